// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmVar: an action field whose value is picked in the editor by kind; the
// game's actions use it for an enum member: stringValue names the enum type, intValue is the member's number.
namespace HutongGames.PlayMaker
{
	public class FsmVar
	{
		public string stringValue = string.Empty;
		public int intValue;
	}
}
