/*
 * The game's local key/value store. Values live in memory and are written to one file in the
 * persistent data folder on Flush (the scenes flush on pause and quit). Ints, strings and bools are
 * kept as they are; objects are kept as their binary-serialized bytes, so GetObject always hands
 * out a fresh copy. With encryption on, the file is AES-encrypted with AESEncoder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using PriveRen.Security;

namespace PriveRen
{
	public static class GamePrefs
	{
		private const string FileName = "GamePrefs.dat";

		// First byte of the file: how the rest is stored.
		private const byte PlainFile = 0;
		private const byte EncryptedFile = 1;

		// 16-byte key and IV of our own; the file only has to be unreadable to a casual look.
		private const string CryptoKey = "GamePrefsStore16";
		private const string CryptoIV = "PrefsStoreVector";

		private static Dictionary<string, object> s_data;
		private static string s_dataPath;
		private static bool s_dirty;
		private static bool s_encryption;
		private static AESEncoder s_encoder;

		private static string filePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		/// <summary>
		/// Chooses how the next Flush writes the file; a file in either form is read.
		/// </summary>
		public static void EnableEncryption(bool enable)
		{
			if (s_encryption != enable)
			{
				s_encryption = enable;
				s_dirty = true;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Data.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Data.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			object value;
			return Data.TryGetValue(key, out value) && value is bool ? (bool)value : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			Set(key, value);
		}

		/// <summary>
		/// The stored object, or a new empty T when the key is missing or holds something else.
		/// </summary>
		public static T GetObject<T>(string key) where T : new()
		{
			T value;
			return GetObject<T>(key, out value) ? value : new T();
		}

		/// <summary>
		/// False (and default T) when the key is missing or its bytes are not a T.
		/// </summary>
		public static bool GetObject<T>(string key, out T value)
		{
			value = default(T);
			object stored;
			byte[] bytes = Data.TryGetValue(key, out stored) ? stored as byte[] : null;
			if (bytes == null)
			{
				return false;
			}

			try
			{
				using (MemoryStream stream = new MemoryStream(bytes))
				{
					object obj = new BinaryFormatter().Deserialize(stream);
					if (obj is T)
					{
						value = (T)obj;
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("GamePrefs: can't read " + key + " : " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// Stores a serializable object by value; null removes the key.
		/// </summary>
		public static void SetObject(string key, object value)
		{
			if (value == null)
			{
				DeleteKey(key);
				return;
			}

			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				Set(key, stream.ToArray());
			}
		}

		public static void DeleteKey(string key)
		{
			if (Data.Remove(key))
			{
				s_dirty = true;
			}
		}

		/// <summary>
		/// Writes the store to its file when something changed since the last write.
		/// </summary>
		public static void Flush()
		{
			if (!s_dirty || s_data == null)
			{
				return;
			}

			try
			{
				byte[] body;
				using (MemoryStream stream = new MemoryStream())
				{
					new BinaryFormatter().Serialize(stream, s_data);
					body = stream.ToArray();
				}

				byte kind = PlainFile;
				if (s_encryption)
				{
					body = Encoding.ASCII.GetBytes(Encoder.EncryptBytes(body));
					kind = EncryptedFile;
				}

				byte[] file = new byte[body.Length + 1];
				file[0] = kind;
				Buffer.BlockCopy(body, 0, file, 1, body.Length);

				string path = filePath;
				string temp = path + ".tmp";
				File.WriteAllBytes(temp, file);
				File.Move(temp, path, true);
				s_dirty = false;
			}
			catch (Exception e)
			{
				Debug.LogWarning("GamePrefs: can't save : " + e.Message);
			}
		}

		private static void Set(string key, object value)
		{
			Data[key] = value;
			s_dirty = true;
		}

		private static AESEncoder Encoder
		{
			get
			{
				if (s_encoder == null)
				{
					s_encoder = new AESEncoder(CryptoKey, CryptoIV);
				}
				return s_encoder;
			}
		}

		/// <summary>
		/// The store, read from the file on first use (and when the data folder changes); an unreadable file starts it empty.
		/// </summary>
		private static Dictionary<string, object> Data
		{
			get
			{
				if (s_data == null || s_dataPath != filePath)
				{
					s_dataPath = filePath;
					s_data = Load() ?? new Dictionary<string, object>();
				}
				return s_data;
			}
		}

		private static Dictionary<string, object> Load()
		{
			string path = filePath;
			if (!File.Exists(path))
			{
				return null;
			}

			try
			{
				byte[] file = File.ReadAllBytes(path);
				if (file.Length < 1)
				{
					return null;
				}

				byte[] body = new byte[file.Length - 1];
				Buffer.BlockCopy(file, 1, body, 0, body.Length);
				if (file[0] == EncryptedFile)
				{
					body = Encoder.DecryptBytes(Encoding.ASCII.GetString(body));
					if (body == null)
					{
						return null;
					}
				}

				using (MemoryStream stream = new MemoryStream(body))
				{
					return new BinaryFormatter().Deserialize(stream) as Dictionary<string, object>;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("GamePrefs: can't load : " + e.Message);
				return null;
			}
		}
	}
}
