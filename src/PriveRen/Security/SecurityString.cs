/*
 * Keeps a string in memory only as AES ciphertext and decrypts it on every read or conversion,
 * using one RijndaelManaged shared by all instances.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PriveRen.Security
{
	public struct SecurityString
	{
		byte[] m_buffer;

		public SecurityString(string x)
		{
			m_buffer = Encrypt(x);
		}

		public override string ToString()
		{
			return Decrypt(m_buffer);
		}

		public static implicit operator SecurityString(string x)
		{
			return new SecurityString(x);
		}

		public static implicit operator string(SecurityString x)
		{
			return Decrypt(x.m_buffer);
		}

		static byte[] Encrypt(string text)
		{
			using (ICryptoTransform transform = m_aes.CreateEncryptor(m_aes.Key, m_aes.IV))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				return transform.TransformFinalBlock(bytes, 0, bytes.Length);
			}
		}

		static string Decrypt(byte[] buffer)
		{
			using (ICryptoTransform transform = m_aes.CreateDecryptor(m_aes.Key, m_aes.IV))
			{
				byte[] result = transform.TransformFinalBlock(buffer, 0, buffer.Length);
				return Encoding.UTF8.GetString(result).TrimEnd('\0');
			}
		}

		/// <summary>
		/// No key is set, so RijndaelManaged generates a random key and IV on first use, and
		/// buffers only decrypt within the same run.
		/// </summary>
		static RijndaelManaged m_aes = new RijndaelManaged();
	}

}
