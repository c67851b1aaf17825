using System;
using System.Diagnostics;
using System.IO;
using HiddenHeart.Start;
using UnityEngine;
using Xunit;

// The player's state (objects, clock, scenes) is one per process, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HiddenHeart.Tests
{
	static class Player
	{
		// A new player's way to the lobby: the terms, a guest login, a nickname, past the notice.
		public const string ToLobby =
			"wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\nclick btnOK\nclick btnGuestLogin\nwait 1\n" +
			"type NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\n";

		// A new player's first stage is the tutorial (the server's Enter answers GameClass=TutorialGame):
		// Surrender ends it, and the server counts it done.
		public const string PastTheTutorial = ToLobby + "click WORLD_MAP\nwait 1\n" +
			"click 1\nwait 1\nclick btnEnter\nwait 8\nclick PauseButtonPrefab(Clone)\nclick btnSurrender\nwait 3\nclick btnExit\nwait 3\n";

		public static string NewSaveFolder()
		{
			return Path.Combine(Path.GetTempPath(), "HiddenHeart.Tests", Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// A new player booted into the scene in this process, as the start does it, with saves of its
		/// own (a new install); what it prints goes to the writer.
		/// </summary>
		public static Host Boot(string scene, StringWriter output)
		{
			Application.persistentDataPath = NewSaveFolder();
			var host = new Host(output);
			host.Boot(scene);
			return host;
		}

		/// <summary>
		/// The start program run as a player runs it, in a process of its own (the game keeps state in
		/// statics, as on a device), with the commands typed on its input, on the install whose saves are
		/// in saveFolder (a new install when none), given the scene argument when there is one, with a new
		/// account of the server at that level when one is given; what it printed.
		/// </summary>
		public static string RunStart(string commands, string saveFolder = null, string scene = null, int level = 1)
		{
			var info = new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"" + (scene != null ? " " + scene : ""))
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			info.Environment["HH_PERSISTENT_DATA_PATH"] = saveFolder ?? NewSaveFolder();
			info.Environment["HH_PLAYER_LEVEL"] = level.ToString();
			using (Process start = Process.Start(info))
			{
				start.StandardInput.Write(commands);
				start.StandardInput.Close();
				var error = start.StandardError.ReadToEndAsync();
				string printed = start.StandardOutput.ReadToEnd();
				Assert.True(start.WaitForExit(120000), "the start did not quit");
				return printed + error.Result;
			}
		}
	}
}
