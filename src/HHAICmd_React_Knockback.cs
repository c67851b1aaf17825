/*
 * Reaction command with no members beyond those of HHAICmd_React_Base.
 */
namespace Telnolor.HiddenHeart
{
	public class HHAICmd_React_Knockback : HHAICmd_React_Base
	{
	}
}
