/*
 * The developer console's command registry. Screens register a handler under a command word while
 * they are open and remove it when they close; Execute runs a typed line, whose first word picks
 * the handler and which reaches it split into words (args[0] is the command itself).
 */
using System;
using System.Collections.Generic;

namespace PriveRen
{
	public static class CC
	{
		private static Dictionary<string, Action<string[], Action<string>>> s_commands = new Dictionary<string, Action<string[], Action<string>>>();

		/// <summary>
		/// Registers a handler; a second Add under the same word replaces the first.
		/// </summary>
		public static void Add(string command, Action<string[], Action<string>> handler)
		{
			if (string.IsNullOrEmpty(command) || handler == null)
			{
				return;
			}
			s_commands[command.ToLowerInvariant()] = handler;
		}

		/// <summary>
		/// Removes a handler; an unknown word is ignored.
		/// </summary>
		public static void Remove(string command)
		{
			if (!string.IsNullOrEmpty(command))
			{
				s_commands.Remove(command.ToLowerInvariant());
			}
		}

		/// <summary>
		/// Runs a command line such as "stone 101,3"; false when no handler has that word.
		/// </summary>
		public static bool Execute(string line, Action<string> output)
		{
			if (output == null)
			{
				output = text => UnityEngine.Debug.Log(text);
			}

			string[] args = (line ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			Action<string[], Action<string>> handler;
			if (args.Length == 0 || !s_commands.TryGetValue(args[0].ToLowerInvariant(), out handler))
			{
				output("Unknown command : " + line);
				return false;
			}

			handler(args, output);
			return true;
		}
	}
}
