using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace app
{
	/// <summary>
	/// AES (CBC, PKCS7 padding) over .NET's ciphers, and the save-file format: a file is the text's
	/// UTF-8 bytes (or raw bytes) encrypted with GenerageKey(key) and GenerageIV(key) of the key
	/// string handed in.
	/// </summary>
	public static class Cryptography
	{
		/// <summary>A 256-bit AES key from a seed string (SHA-256 of its UTF-8 bytes).</summary>
		public static byte[] GenerageKey(string seed)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty));
			}
		}

		/// <summary>A 128-bit AES IV from a seed string (MD5 of its UTF-8 bytes).</summary>
		public static byte[] GenerageIV(string seed)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty));
			}
		}

		/// <summary>Encrypts data; null when it cannot (no data, bad key or IV).</summary>
		public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
		{
			return Run(data, key, iv, true);
		}

		/// <summary>Decrypts data; null when it cannot (no data, wrong key or IV, damaged bytes).</summary>
		public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
		{
			return Run(data, key, iv, false);
		}

		static byte[] Run(byte[] data, byte[] key, byte[] iv, bool encrypt)
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				using (Aes aes = Create(key, iv))
				{
					return encrypt ? aes.EncryptCbc(data, iv, PaddingMode.PKCS7) : aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
				}
			}
			catch (Exception e)
			{
				Util.LogWarning("Cryptography." + (encrypt ? "Encrypt" : "Decrypt") + " failed: " + e.Message);
				return null;
			}
		}

		static Aes Create(byte[] key, byte[] iv)
		{
			Aes aes = Aes.Create();
			aes.Key = key;
			aes.IV = iv;
			return aes;
		}

		/// <summary>Writes the text encrypted with the key string; false when it cannot be written.</summary>
		public static bool Save(string path, string key, string text)
		{
			return Save(path, key, Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		/// <summary>Writes the bytes encrypted with the key string; false when it cannot be written.</summary>
		public static bool Save(string path, string key, byte[] data)
		{
			byte[] encrypted = Encrypt(data, GenerageKey(key), GenerageIV(key));
			if (encrypted == null)
			{
				return false;
			}
			try
			{
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				File.WriteAllBytes(path, encrypted);
				return true;
			}
			catch (Exception e)
			{
				Util.LogWarning("Cryptography.Save failed: " + path + ": " + e.Message);
				return false;
			}
		}

		/// <summary>The text of a file written by Save; "" when missing or unreadable.</summary>
		public static string Load(string path, string key)
		{
			byte[] data = ReadFile(path);
			return data == null ? string.Empty : DecryptForSavedBytes(data, key);
		}

		/// <summary>The bytes of a file written by Save; null when missing or unreadable.</summary>
		public static byte[] LoadBytes(string path, string key)
		{
			byte[] data = ReadFile(path);
			return data == null ? null : Decrypt(data, GenerageKey(key), GenerageIV(key));
		}

		/// <summary>The text of bytes in the Save format (a file read elsewhere); "" when they do not decrypt.</summary>
		public static string DecryptForSavedBytes(byte[] data, string key)
		{
			byte[] decrypted = Decrypt(data, GenerageKey(key), GenerageIV(key));
			return decrypted == null ? string.Empty : Encoding.UTF8.GetString(decrypted);
		}

		/// <summary>SHA-256 of the text's UTF-8 bytes as lowercase hex (64 characters).</summary>
		public static string CalcSha256(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		static byte[] ReadFile(string path)
		{
			try
			{
				return File.Exists(path) ? File.ReadAllBytes(path) : null;
			}
			catch (Exception e)
			{
				Util.LogWarning("Cryptography.Load failed: " + path + ": " + e.Message);
				return null;
			}
		}
	}
}
