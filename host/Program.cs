// dotnet run --project host [--data <folder>] [--server <url>]  (commands on standard input, see README)
// dotnet run --project host --make-tables <version>  (makes assets/bundle/tables_<version>.unity3d from assets/tables)
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string dataPath = Path.Combine(Directory.GetCurrentDirectory(), ".data");
		string serverURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data") dataPath = args[i + 1];
			else if (args[i] == "--server") serverURL = args[i + 1];
			else if (args[i] == "--make-tables")
			{
				string assets = GameHost.FindAssets();
				Console.WriteLine(TableBundle.Make(Path.Combine(assets, "tables"), Path.Combine(assets, "bundle"), int.Parse(args[i + 1])));
				return 0;
			}
		}

		GameHost.Start(dataPath, serverURL);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (GameHost.Execute(line, Console.Out) == false) return 0;
		}
		GameHost.Execute("quit", Console.Out);	// the end of the commands ends the app
		return 0;
	}
}
