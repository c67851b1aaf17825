// Stand-in for ACTk (Anti-Cheat Toolkit) CodeStage.AntiCheat.ObscuredTypes.ObscuredLong: keeps a long XORed with a key.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// A long kept in memory as value XOR key. Encrypt and Decrypt with the same key give the value
	/// back; an ObscuredLong converts to and from long.
	/// </summary>
	public struct ObscuredLong
	{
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
