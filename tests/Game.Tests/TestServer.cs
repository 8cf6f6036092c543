using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Runs the server stand-in (stubs/server) on a free port of this machine for one test class.
public sealed class TestServer : IDisposable
{
	readonly Process m_process;
	public readonly string url;

	public TestServer() : this(null) { }

	public TestServer(Dictionary<string, string> settings)
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		url = "http://127.0.0.1:" + port;

		string assets = GameHost.FindAssets();
		if (File.Exists(Path.Combine(assets, "bundle", "tables_1.unity3d")) == false)
			TableBundle.Make(Path.Combine(assets, "tables"), Path.Combine(assets, "bundle"), 1);

		var info = new ProcessStartInfo("node", Path.Combine(Path.GetDirectoryName(assets), "stubs", "server", "server.js"))
		{
			RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.Environment["PORT"] = port.ToString();
		if (settings != null) foreach (var setting in settings) info.Environment[setting.Key] = setting.Value;
		m_process = Process.Start(info);
		var ready = new ManualResetEventSlim();
		m_process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
		m_process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("server: " + e.Data); };
		m_process.BeginOutputReadLine();
		m_process.BeginErrorReadLine();
		if (ready.Wait(15000) == false) throw new InvalidOperationException("the server stand-in did not start");
	}

	public void Dispose()
	{
		if (m_process.HasExited == false) m_process.Kill(true);
		m_process.Dispose();
	}
}
