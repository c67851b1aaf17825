using System;
using System.IO;

namespace HiddenHeart.Start
{
	/// <summary>
	/// dotnet run --project start -- [scene] [--input FILE]
	/// Loads the scene (default: the boot scene, level 0), then carries out the commands typed on
	/// standard input, or read from FILE, until they end or the game quits.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string scene = null, input = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--input" && i + 1 < args.Length) input = args[++i];
				else if (args[i] == "--help" || args[i] == "-h")
				{
					Console.WriteLine("dotnet run --project start -- [scene] [--input FILE]\n" + Host.Help);
					return 0;
				}
				else scene = args[i];
			}
			var host = new Host(Console.Out);
			try
			{
				host.Boot(scene);
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}
			using (TextReader commands = input != null ? new StreamReader(input) : Console.In)
				host.Run(commands);
			return 0;
		}
	}
}
