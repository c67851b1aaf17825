// Stands in for the game server's side of the CYRATIA wire protocol: body encryption, request signature and the session key exchange.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace HiddenHeartServer
{
	/// <summary>
	/// The server's half of the protocol written out at the top of the client's NetHttpClient.cs:
	/// body = Base64(UTF-8(Base64(IV + AES-128-CBC-PKCS7(UTF-8 json)))), the AES key being the first
	/// 16 bytes of the UTF-8 of the secret; the secret is the initial one until a session key is
	/// agreed, then the lowercase hex SHA256 of the key's decimal text. The key exchange is
	/// Diffie-Hellman over P = 83, G = 8; the server keeps the key of every Exp:ServerExp pair it
	/// answered.
	/// </summary>
	public class GameServerCodec
	{
		public const string InitialSecret = "abcd1234abcd1234abcd1234abcd1234";
		public const long SharedP = 83;
		public const long SharedG = 8;
		const int kBlockBytes = 16;
		const int kKeyBytes = 16;

		readonly object m_lock = new object();
		readonly Dictionary<string, string> m_sessionSecrets = new Dictionary<string, string>();

		/// <summary>
		/// Answers the client's public value Exp: picks b in [2, P-2], keeps the key Exp^b mod P
		/// under "Exp:ServerExp" and returns ServerExp = G^b mod P.
		/// </summary>
		public long AgreeSessionKey(long clientExp)
		{
			long exp = ((clientExp % SharedP) + SharedP) % SharedP;
			long b = 2 + RandomBelow(SharedP - 3);
			long serverExp = (long)BigInteger.ModPow(SharedG, b, SharedP);
			long key = (long)BigInteger.ModPow(exp, b, SharedP);
			lock (m_lock)
			{
				m_sessionSecrets[clientExp + ":" + serverExp] = SecretOfKey(key);
			}
			return serverExp;
		}

		/// <summary>
		/// The secret of a request: the initial one without a session header, the agreed key's one
		/// with it; null for a header that names no agreed pair.
		/// </summary>
		public string SecretOfSession(string sessionHeader)
		{
			if (string.IsNullOrEmpty(sessionHeader))
			{
				return InitialSecret;
			}
			lock (m_lock)
			{
				string secret;
				return m_sessionSecrets.TryGetValue(sessionHeader.Trim(), out secret) ? secret : null;
			}
		}

		/// <summary>The AES secret of an agreed key: lowercase hex SHA256 of its decimal text.</summary>
		public static string SecretOfKey(long key)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(key.ToString())));
			}
		}

		/// <summary>The JSON text of a request body, or null when it is not a body made with this secret.</summary>
		public static string DecodeBody(string body, string secret)
		{
			if (string.IsNullOrEmpty(body))
			{
				return null;
			}
			try
			{
				string inner = Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim()));
				byte[] input = Convert.FromBase64String(inner);
				if (input.Length < kBlockBytes * 2 || input.Length % kBlockBytes != 0)
				{
					return null;
				}
				using (Aes aes = CreateAes(secret))
				{
					byte[] iv = new byte[kBlockBytes];
					Buffer.BlockCopy(input, 0, iv, 0, kBlockBytes);
					aes.IV = iv;
					using (ICryptoTransform decryptor = aes.CreateDecryptor())
					{
						byte[] plain = decryptor.TransformFinalBlock(input, kBlockBytes, input.Length - kBlockBytes);
						return Encoding.UTF8.GetString(plain);
					}
				}
			}
			catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
			{
				return null;
			}
		}

		/// <summary>A response body holding json, encrypted with secret (a new random IV each time).</summary>
		public static string EncodeBody(string json, string secret)
		{
			byte[] plain = Encoding.UTF8.GetBytes(json ?? string.Empty);
			using (Aes aes = CreateAes(secret))
			{
				aes.GenerateIV();
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
					byte[] output = new byte[kBlockBytes + cipher.Length];
					Buffer.BlockCopy(aes.IV, 0, output, 0, kBlockBytes);
					Buffer.BlockCopy(cipher, 0, output, kBlockBytes, cipher.Length);
					string inner = Convert.ToBase64String(output);
					return Convert.ToBase64String(Encoding.UTF8.GetBytes(inner));
				}
			}
		}

		/// <summary>
		/// The request signature: lowercase hex HMAC-SHA256 (key UTF-8 of hmacSecret) of
		/// API \n Pad \n SvcSecret \n body.
		/// </summary>
		public static string Sign(string hmacSecret, string svcSecret, string api, string pad, string body)
		{
			string message = api + "\n" + pad + "\n" + (svcSecret ?? string.Empty) + "\n" + (body ?? string.Empty);
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(hmacSecret ?? string.Empty)))
			{
				return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
			}
		}

		static Aes CreateAes(string secret)
		{
			byte[] key = new byte[kKeyBytes];
			byte[] secretBytes = Encoding.UTF8.GetBytes(secret ?? string.Empty);
			Buffer.BlockCopy(secretBytes, 0, key, 0, Math.Min(key.Length, secretBytes.Length));
			Aes aes = Aes.Create();
			aes.KeySize = kKeyBytes * 8;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = key;
			return aes;
		}

		static string ToHex(byte[] bytes)
		{
			StringBuilder hex = new StringBuilder(bytes.Length * 2);
			for (int i = 0; i < bytes.Length; i++)
			{
				hex.Append(bytes[i].ToString("x2"));
			}
			return hex.ToString();
		}

		static long RandomBelow(long bound)
		{
			byte[] bytes = new byte[8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return (long)(BitConverter.ToUInt64(bytes, 0) % (ulong)bound);
		}
	}
}
