// Stand-in for OpenIAB (OnePF) Options and OptionsVerifyMode: how the billing service is set up.
using System.Collections.Generic;

namespace OnePF
{
	/// <summary>Whether purchases are checked against the store keys on the device (the game skips it).</summary>
	public enum OptionsVerifyMode
	{
		VERIFY_SKIP,
	}

	/// <summary>The billing set-up that OpenIAB.init takes: the verify mode and a public key per store.</summary>
	public class Options
	{
		public OptionsVerifyMode verifyMode;

		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}
}
