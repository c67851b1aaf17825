// Stand-in for PlayMaker's HutongGames.PlayMaker.FsmOwnerDefault: an action's target GameObject, either the FSM's own
// GameObject (the default) or one given in GameObject; Fsm.GetOwnerDefaultTarget resolves it.
namespace HutongGames.PlayMaker
{
	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption = OwnerDefaultOption.UseOwner;
		public FsmGameObject GameObject = new FsmGameObject();
	}
}
