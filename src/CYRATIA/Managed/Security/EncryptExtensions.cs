using System;
using System.Security.Cryptography;
using System.Text;

namespace CYRATIA.Managed.Security
{
	/// <summary>
	/// String helpers of the protocol: hex digests, AES with a text secret, Base64 over UTF-8 and
	/// a stable 64-bit hash. Every string here is UTF-8 text; the wire format they make is written
	/// out at the top of NetHttpClient.cs.
	/// </summary>
	public static class EncryptExtensions
	{
		const int kBlockBytes = 16;

		/// <summary>
		/// The digest of the UTF-8 bytes of value, as lowercase hex (SHA256: 64 characters).
		/// A null value hashes as the empty string.
		/// </summary>
		public static string ComputeHashString(this string value, HashType hashType)
		{
			byte[] digest = ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty), hashType);
			StringBuilder hex = new StringBuilder(digest.Length * 2);
			for (int i = 0; i < digest.Length; i++)
			{
				hex.Append(digest[i].ToString("x2"));
			}
			return hex.ToString();
		}

		/// <summary>
		/// AES-CBC with PKCS7 padding. The key is the first keySize/8 bytes of the UTF-8 bytes of
		/// secret (zero-filled when the secret is shorter); the IV is 16 random bytes. Returns
		/// Base64(IV + ciphertext). keySize is 128, 192 or 256.
		/// </summary>
		public static string ToAESEncrypt(this string plainText, string secret, int keySize)
		{
			byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
			using (Aes aes = CreateAes(secret, keySize))
			{
				aes.GenerateIV();
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
					byte[] output = new byte[kBlockBytes + cipher.Length];
					Buffer.BlockCopy(aes.IV, 0, output, 0, kBlockBytes);
					Buffer.BlockCopy(cipher, 0, output, kBlockBytes, cipher.Length);
					return Convert.ToBase64String(output);
				}
			}
		}

		/// <summary>
		/// The reverse of ToAESEncrypt with the same secret and keySize. Text that is not such a
		/// cipher text, or that was made with another secret, gives an empty string (and a warning
		/// in the log), so a response that cannot be read reaches its handler as an empty reply.
		/// </summary>
		public static string ToAESDecrypt(this string cipherText, string secret, int keySize)
		{
			if (string.IsNullOrEmpty(cipherText))
			{
				return string.Empty;
			}

			try
			{
				byte[] input = Convert.FromBase64String(cipherText);
				if (input.Length < kBlockBytes * 2 || input.Length % kBlockBytes != 0)
				{
					throw new CryptographicException("cipher text too short");
				}

				using (Aes aes = CreateAes(secret, keySize))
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
			catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentException)
			{
				UnityEngine.Debug.LogWarning("[EncryptExtensions] AES text could not be decrypted: " + e.Message);
				return string.Empty;
			}
		}

		/// <summary>Base64 of the UTF-8 bytes of value (null gives an empty string).</summary>
		public static string EncodeBase64(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
		}

		/// <summary>
		/// The UTF-8 text of Base64 value; text that is not Base64 gives an empty string (and a
		/// warning in the log).
		/// </summary>
		public static string DecodeBase64(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(value.Trim()));
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogWarning("[EncryptExtensions] not Base64: " + e.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// A 64-bit hash of value that is the same on every run and machine (unlike
		/// string.GetHashCode): the first 8 bytes of the SHA256 digest of its UTF-8 bytes, read
		/// little-endian. The level code makes actor GUIDs with it.
		/// </summary>
		public static long GetInt64HashCode(this string value)
		{
			byte[] digest = ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty), HashType.SHA256);
			long hash = 0;
			for (int i = 7; i >= 0; i--)
			{
				hash = (hash << 8) | digest[i];
			}
			return hash;
		}

		static byte[] ComputeHash(byte[] data, HashType hashType)
		{
			switch (hashType)
			{
				case HashType.SHA256:
					using (SHA256 sha = SHA256.Create())
					{
						return sha.ComputeHash(data);
					}
				default:
					throw new ArgumentOutOfRangeException("hashType", hashType, null);
			}
		}

		static Aes CreateAes(string secret, int keySize)
		{
			if (keySize != 128 && keySize != 192 && keySize != 256)
			{
				throw new ArgumentOutOfRangeException("keySize", keySize, "AES key size is 128, 192 or 256");
			}

			byte[] key = new byte[keySize / 8];
			byte[] secretBytes = Encoding.UTF8.GetBytes(secret ?? string.Empty);
			Buffer.BlockCopy(secretBytes, 0, key, 0, Math.Min(key.Length, secretBytes.Length));

			Aes aes = Aes.Create();
			aes.KeySize = keySize;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = key;
			return aes;
		}
	}
}
