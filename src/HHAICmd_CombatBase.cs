/*
 * An empty subclass of HHAICommand with no members of its own.
 */
namespace Telnolor.HiddenHeart
{
    public class HHAICmd_CombatBase : HHAICommand
    {
    }
}
