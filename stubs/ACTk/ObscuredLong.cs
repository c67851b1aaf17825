// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.ObscuredTypes.ObscuredLong: keeps a long XORed with a key, and a plain decoy that the obscured value's detector checks.
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// A long kept in memory as value XOR key, beside a plain copy (the decoy that a memory editor
	/// finds and changes). Encrypt and Decrypt with the same key give the value back; an ObscuredLong
	/// converts to and from long, and a read whose decoy no longer matches the value is reported to the
	/// running ObscuredCheatingDetector.
	/// </summary>
	public struct ObscuredLong
	{
		const long kDefaultKey = 0x2F5C_A61B_39D0_7E44;

		long m_CryptoKey;
		long m_HiddenValue;
		long m_FakeValue;

		public static long Encrypt(long value, long key)
		{
			return value ^ key;
		}

		public static long Decrypt(long value, long key)
		{
			return value ^ key;
		}

		public static implicit operator ObscuredLong(long value)
		{
			ObscuredLong obscured = new ObscuredLong();
			obscured.m_CryptoKey = kDefaultKey;
			obscured.m_HiddenValue = Encrypt(value, kDefaultKey);
			obscured.m_FakeValue = value;
			return obscured;
		}

		public static implicit operator long(ObscuredLong value)
		{
			long decrypted = Decrypt(value.m_HiddenValue, value.m_CryptoKey);
			if (decrypted != value.m_FakeValue && ObscuredCheatingDetector.isRunning)
				ObscuredCheatingDetector.Instance.OnCheatingDetected();
			return decrypted;
		}

		public override string ToString()
		{
			return ((long)this).ToString();
		}
	}
}
