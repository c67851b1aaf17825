using System;
using System.Numerics;
using System.Security.Cryptography;

namespace CYRATIA.Managed.Security
{
	/// <summary>
	/// One side of the protocol's Diffie-Hellman session key exchange (the wire side is written out
	/// at the top of NetHttpClient.cs). ImportSessionParameters(P, G) picks a private exponent a and
	/// makes the public value ExpValue = G^a mod P, which the client sends in the Auth request (Exp);
	/// GenerateKey(serverExp) takes the server's public value from the Auth response (ServerExp) and
	/// makes Key = serverExp^a mod P, the number the server makes as Exp^b mod P. Until GenerateKey
	/// runs, Key is 0 and the session secret is the protocol's initial one.
	/// The last SessionKey that ran an exchange is the client's session: NetHttpClient names its
	/// agreed public values in the X-CYRATIA-Session header and encrypts the faults it makes itself
	/// with its secret.
	/// </summary>
	public class SessionKey
	{
		/// <summary>The AES secret of a session before its key is agreed (the Auth request and response).</summary>
		internal const string InitialSecret = "abcd1234abcd1234abcd1234abcd1234";

		static readonly object s_lock = new object();
		static SessionKey s_current;

		long m_P;
		long m_G;
		long m_Private;
		long m_ExpValue;
		long m_Key;
		long m_AgreedExp;
		long m_AgreedServerExp;
		bool m_bAgreed;

		/// <summary>This side's public value G^a mod P, 0 before ImportSessionParameters.</summary>
		public long ExpValue { get { return m_ExpValue; } }

		/// <summary>The agreed key (serverExp^a mod P), 0 before GenerateKey.</summary>
		public long Key { get { return m_Key; } }

		/// <summary>
		/// Starts an exchange over the group (p, g): a new private exponent a in [2, p-2] and
		/// ExpValue = g^a mod p. The key agreed before, if any, stays in use until GenerateKey.
		/// </summary>
		public void ImportSessionParameters(long p, long g)
		{
			if (p < 5 || g < 2 || g >= p)
			{
				throw new ArgumentOutOfRangeException("p", string.Format("bad session parameters P={0} G={1}", p, g));
			}

			lock (s_lock)
			{
				m_P = p;
				m_G = g;
				m_Private = 2 + RandomBelow(p - 3);
				m_ExpValue = ModPow(m_G, m_Private, m_P);
				s_current = this;
			}
		}

		/// <summary>
		/// Ends the exchange with the other side's public value: Key = serverExp^a mod P. Needs
		/// ImportSessionParameters first.
		/// </summary>
		public void GenerateKey(long serverExp)
		{
			lock (s_lock)
			{
				if (m_P == 0)
				{
					throw new InvalidOperationException("SessionKey.GenerateKey before ImportSessionParameters");
				}
				if (serverExp <= 0 || serverExp >= m_P)
				{
					UnityEngine.Debug.LogWarning(string.Format("[SessionKey] server public value {0} is outside 1..{1}", serverExp, m_P - 1));
				}

				long exp = ((serverExp % m_P) + m_P) % m_P;
				m_Key = ModPow(exp, m_Private, m_P);
				m_AgreedExp = m_ExpValue;
				m_AgreedServerExp = serverExp;
				m_bAgreed = true;
				s_current = this;
			}
		}

		/// <summary>
		/// The client's session for the transport: its agreed public values ("Exp:ServerExp") or
		/// null before any key is agreed, and the AES secret now in use.
		/// </summary>
		internal static void GetCurrentSession(out string sessionHeader, out string secret)
		{
			lock (s_lock)
			{
				if (s_current == null || !s_current.m_bAgreed)
				{
					sessionHeader = null;
					secret = InitialSecret;
					return;
				}
				sessionHeader = string.Format("{0}:{1}", s_current.m_AgreedExp, s_current.m_AgreedServerExp);
				secret = s_current.m_Key.ToString().ComputeHashString(HashType.SHA256);
			}
		}

		static long ModPow(long value, long exponent, long modulus)
		{
			return (long)BigInteger.ModPow(value, exponent, modulus);
		}

		// A uniform number in [0, bound).
		static long RandomBelow(long bound)
		{
			byte[] bytes = new byte[8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			ulong value = BitConverter.ToUInt64(bytes, 0);
			return (long)(value % (ulong)bound);
		}
	}
}
