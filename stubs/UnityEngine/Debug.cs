// Stand-in for UnityEngine.Debug (engine not available here): logs to the console, draws nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always true here; Unity's is false in a release player.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Write("", message);
		}

		/// <summary>
		/// The context is ignored here; Unity uses it to highlight that object from the log entry.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write("", message);
		}

		public static void LogWarning(object message)
		{
			Write("Warning: ", message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write("Warning: ", message);
		}

		public static void LogError(object message)
		{
			Write("Error: ", message);
		}

		public static void LogError(object message, Object context)
		{
			Write("Error: ", message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: ", exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write("Exception: ", exception);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write("", string.Format(format, args));
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write("Warning: ", string.Format(format, args));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write("Error: ", string.Format(format, args));
		}

		/// <summary>
		/// Unity's Assert calls are compiled away unless UNITY_ASSERTIONS is defined; these always
		/// run and print to the console.
		/// </summary>
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Write("Assertion failed", "");
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Write("Assertion failed: ", message);
			}
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		private static string s_LastText;
		private static bool s_Repeating;

		// A line logged again at once (a warning each frame) is shown once.
		private static void Write(string prefix, object message)
		{
			string text = prefix + (message == null ? "Null" : message.ToString());
			lock (typeof(Debug))
			{
				if (text == s_LastText)
				{
					if (!s_Repeating)
					{
						Console.Out.WriteLine("(the line above repeats; the repeats are not shown)");
						s_Repeating = true;
					}
					return;
				}
				s_LastText = text;
				s_Repeating = false;
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}
	}
}
