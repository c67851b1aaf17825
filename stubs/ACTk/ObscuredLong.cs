// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.ObscuredTypes.ObscuredLong: keeps a long XORed with a key.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// A long kept in memory as value XOR key. Encrypt and Decrypt with the same key give the value
	/// back; an ObscuredLong converts to and from long.
	/// </summary>
	public struct ObscuredLong
	{
		const long kDefaultKey = 0x2F5C_A61B_39D0_7E44;

		long m_CryptoKey;
		long m_HiddenValue;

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
			return obscured;
		}

		public static implicit operator long(ObscuredLong value)
		{
			return Decrypt(value.m_HiddenValue, value.m_CryptoKey);
		}

		public override string ToString()
		{
			return ((long)this).ToString();
		}
	}
}
