// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.SpeedHackDetector: a detector that runs and never fires by itself.
namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The speed hack detector. The stand-in's clock is the player loop's fixed step, which nothing
	/// outside can speed up, so it never finds a speed hack by itself.
	/// </summary>
	public class SpeedHackDetector : ActDetectorBase<SpeedHackDetector>
	{
	}
}
