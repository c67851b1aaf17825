// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmObject: a variable holding any engine object (a pawn, a controller, an inventory ...).
namespace HutongGames.PlayMaker
{
	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value;
	}
}
