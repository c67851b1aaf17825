// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector: a detector that runs and never fires by itself.
namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The detector of changed obscured values. The stand-in's obscured types (ObscuredLong) keep no
	/// decoy copy that a memory editor could change, so it never fires by itself.
	/// </summary>
	public class ObscuredCheatingDetector : ActDetectorBase<ObscuredCheatingDetector>
	{
	}
}
