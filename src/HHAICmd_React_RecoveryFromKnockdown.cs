/*
 * Reaction command with no members beyond those of HHAICmd_React_Base.
 */
namespace Telnolor.HiddenHeart
{
	public class HHAICmd_React_RecoveryFromKnockdown : HHAICmd_React_Base
	{
	}
}
