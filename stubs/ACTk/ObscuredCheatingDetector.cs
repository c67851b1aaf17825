// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector: fires when an obscured value is read whose plain decoy was changed.
namespace CodeStage.AntiCheat.Detectors
{
	/// <summary>
	/// The detector of changed obscured values: while it runs, an ObscuredLong whose decoy no longer
	/// matches its encrypted value (changed behind the encryption) is reported to it when it is read.
	/// </summary>
	public class ObscuredCheatingDetector : ActDetectorBase<ObscuredCheatingDetector>
	{
	}
}
