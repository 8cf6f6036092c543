using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The server stand-in (stubs/server) on a free port of this machine, one for the test run: the game keeps its
// socket manager for the whole process, as on a phone, so the address stays; Restart changes the server's settings.
public static class TestServer
{
	static Process s_process;
	static int s_port;

	public static string url { get { if (s_process == null) Restart(); return "http://127.0.0.1:" + s_port; } }

	// settings: the server's environment variables (stubs/server/server.js); state in memory starts anew
	public static void Restart(Dictionary<string, string> settings = null)
	{
		Stop();
		if (s_port == 0)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			s_port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
		}

		string assets = GameHost.FindAssets();
		if (File.Exists(Path.Combine(assets, "bundle", "tables_1.unity3d")) == false)
			TableBundle.Make(Path.Combine(assets, "tables"), Path.Combine(assets, "bundle"), 1);

		var info = new ProcessStartInfo("node", Path.Combine(Path.GetDirectoryName(assets), "stubs", "server", "server.js"))
		{
			RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.Environment["PORT"] = s_port.ToString();
		if (settings != null) foreach (var setting in settings) info.Environment[setting.Key] = setting.Value;
		s_process = Process.Start(info);
		var ready = new ManualResetEventSlim();
		s_process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
		s_process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("server: " + e.Data); };
		s_process.BeginOutputReadLine();
		s_process.BeginErrorReadLine();
		if (ready.Wait(15000) == false) throw new InvalidOperationException("the server stand-in did not start");
	}

	static void Stop()
	{
		if (s_process == null) return;
		if (s_process.HasExited == false) { s_process.Kill(true); s_process.WaitForExit(); }
		s_process.Dispose();
		s_process = null;
	}
}
