/*
 * Encrypts and decrypts strings or bytes with AES in CBC mode and PKCS7 padding, and passes
 * ciphertext as Base64 text. One RijndaelManaged, set up once in a constructor, serves every call,
 * and each call makes its own transform.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace PriveRen.Security
{
	public class AESEncoder
	{
		public AESEncoder(string key, string iv)
		{
			crypto = new RijndaelManaged();
			crypto.Mode = CipherMode.CBC;
			crypto.Padding = PaddingMode.PKCS7;
			crypto.KeySize = 128;
			crypto.BlockSize = 128;
			// Setting Key after KeySize lets the key length decide the size. The UTF-8 bytes must
			// number 16, 24 or 32, and the IV must be 16 bytes to match BlockSize, or the setter
			// throws.
			crypto.Key = Encoding.UTF8.GetBytes(key);
			crypto.IV = Encoding.UTF8.GetBytes(iv);
		}

		public AESEncoder(byte[] key, byte[] iv)
		{
			crypto = new RijndaelManaged();
			crypto.Mode = CipherMode.CBC;
			crypto.Padding = PaddingMode.PKCS7;
			crypto.KeySize = 128;
			crypto.BlockSize = 128;
			crypto.Key = key;
			crypto.IV = iv;
		}

		public string Encrypt(string text)
		{
			using (ICryptoTransform transform = crypto.CreateEncryptor())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				byte[] result = transform.TransformFinalBlock(bytes, 0, bytes.Length);

				return Convert.ToBase64String(result);
			}
		}

		public string Decrypt(string text)
		{
			try
			{
				using (ICryptoTransform transform = crypto.CreateDecryptor())
				{
					byte[] bytes = Convert.FromBase64String(text);
					byte[] result = transform.TransformFinalBlock(bytes, 0, bytes.Length);

					// Trailing NUL characters are trimmed. Bad Base64, a wrong key or broken padding
					// is logged and gives an empty string here, while DecryptBytes gives null.
					return Encoding.UTF8.GetString(result).TrimEnd('\0');
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return string.Empty;
			}
		}

		public string EncryptBytes(byte[] bytes)
		{
			using (ICryptoTransform transform = crypto.CreateEncryptor())
			{
				byte[] result = transform.TransformFinalBlock(bytes, 0, bytes.Length);

				return Convert.ToBase64String(result);
			}
		}

		public byte[] DecryptBytes(string text)
		{
			try
			{
				using (ICryptoTransform transform = crypto.CreateDecryptor())
				{
					byte[] bytes = Convert.FromBase64String(text);
					return transform.TransformFinalBlock(bytes, 0, bytes.Length);
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		RijndaelManaged crypto;
	}
}
