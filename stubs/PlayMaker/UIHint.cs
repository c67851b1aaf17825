// Stand-in for PlayMaker's HutongGames.PlayMaker.UIHint: how the editor shows an action's field (the hints src names).
namespace HutongGames.PlayMaker
{
	public enum UIHint
	{
		Variable,
		Animation,
		FsmBool,
		FsmColor,
		FsmEvent,
		FsmFloat,
		FsmGameObject,
		FsmInt,
		FsmObject,
		FsmString,
		FsmVector2,
		FsmVector3
	}
}
