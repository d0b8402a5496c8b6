using System;
using System.IO;

/// <summary>
/// dotnet run --project example/ConsolePlayer -- [--data DIR] [--screen WxH] [--update-server URL]
/// --update-server sets FOF_UPDATE_SERVER, which points the game's update host https://game.example at URL.
/// Boots the game, prints the screen, then carries out one command a line from standard input and prints
/// the screen again, until quit, the end of input, or the game quits.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Directory.GetCurrentDirectory(), "FacetsOfFateData");
		int width = 1920, height = 1080;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--update-server" && i + 1 < args.Length) Environment.SetEnvironmentVariable(UnityEngine.Networking.UnityWebRequest.UpdateServerVariable, args[++i]);
			else if (args[i] == "--screen" && i + 1 < args.Length && TryParseSize(args[++i], out width, out height)) { }
			else
			{
				Console.Error.WriteLine("Usage: ConsolePlayer [--data DIR] [--screen WxH] [--update-server URL]");
				return 2;
			}
		}

		var player = new Player();
		player.Boot(data, width, height);
		Console.Out.Write(player.Screen());
		Console.Out.WriteLine("Commands: " + Player.Commands);
		string line;
		while (!player.Quit && (line = Console.In.ReadLine()) != null)
		{
			Console.Out.WriteLine("> " + line);
			string message = player.Run(line);
			if (message != "") Console.Out.WriteLine(message);
			if (!player.Quit) Console.Out.Write(player.Screen());
		}
		return 0;
	}

	static bool TryParseSize(string s, out int width, out int height)
	{
		width = height = 0;
		var parts = s.ToLowerInvariant().Split('x');
		return parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height) && width > 0 && height > 0;
	}
}
