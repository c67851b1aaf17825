using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// One step of a scripted route (HHAIController.ScriptedMove): the spot to go to, the seconds
	/// the move there should take (0: at the pawn's own speed), and the step after it (null: the
	/// route ends at this spot).
	/// </summary>
	public class HHRoute
	{
		public Vector3 Spot;
		public float Duration;
		public HHRoute NextSpot;
	}
}
