using Telnolor.Core;

namespace Telnolor.Engine
{
	/// <summary>
	/// The base of an actor's visible mesh. A mesh has numbered slots where a weapon's parts and
	/// effects are shown; a weapon's fire mode picks its slot.
	/// </summary>
	public class NxMeshBase : NxActorBase
	{
		public enum EMeshSlot
		{
			MS_Slot0 = 0,
			MS_Slot1 = 1,
			MS_Slot2 = 2,
			MS_Slot3 = 3,
		}
	}
}
