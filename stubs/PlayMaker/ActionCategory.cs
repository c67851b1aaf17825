// Stand-in for PlayMaker's HutongGames.PlayMaker.ActionCategory: the built-in action menu groups (the one src names).
namespace HutongGames.PlayMaker
{
	public enum ActionCategory
	{
		GUI
	}
}
