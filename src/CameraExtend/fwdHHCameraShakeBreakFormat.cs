namespace Telnolor.HiddenHeart.CameraExtend
{
	/// <summary>
	/// How many times a camera shake runs its decay before it stops (the loop count of
	/// HHCamera.PlayShakeCamera and HHCameraShake.DoShake).
	/// </summary>
	public static class fwdHHCameraShakeBreakFormat
	{
		/// <summary>Once, as HHCameraShake.DoShake() shakes by default.</summary>
		public const int Normal = 1;
	}
}
