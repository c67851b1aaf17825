using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Text;
using UnityEngine;
using Telnolor.Engine.Controller;

namespace HiddenHeart.Start
{
	/// <summary>
	/// Runs the player: loads a scene, runs frames, and carries out what a player does, one typed
	/// command a line.
	/// </summary>
	public sealed class Host
	{
		readonly TextWriter m_out;
		static HiddenHeartServer.GameServer s_server;

		/// <summary>
		/// The game's server stand-in on 127.0.0.1, started once a process, with the client pointed at it
		/// (CYRATIA_API_HOST) before the game makes its first request.
		/// </summary>
		public static string ServerUrl
		{
			get
			{
				if (s_server == null)
				{
					s_server = new HiddenHeartServer.GameServer(Path.Combine(Application.dataPath, "Resources", "GameData"));
					// The game counts its time by frames (a wait runs fast), so the server's ticket clock
					// goes on with the game's time from the host's time at its start.
					DateTime started = DateTime.UtcNow.AddSeconds(-Time.unscaledTime);
					s_server.Clock = () => started.AddSeconds(Time.unscaledTime);
					Environment.SetEnvironmentVariable("CYRATIA_API_HOST", s_server.Start(0));
				}
				return s_server.BaseUrl;
			}
		}

		public Host(TextWriter output)
		{
			m_out = output;
		}

		public const string Help =
			"commands:\n" +
			"  click NAME       tap the active object of that name (or path a/b/c): Mouse0 goes down where it is and the\n" +
			"                   tap reaches it, unless a collider of a panel of a higher depth covers that place; else the\n" +
			"                   open native dialog's button of that label or the immediate-mode GUI's button of that text;\n" +
			"                   and run a frame\n" +
			"  press NAME       press the active object of that name and hold it (release NAME lets it go), and run a frame\n" +
			"  type NAME TEXT   type TEXT into the input of that name, press Return and run a frame\n" +
			"  key KEYCODE      press a key (Escape, Space, A, Mouse0, ...) and run a frame\n" +
			"  wait SECONDS     let that much game time pass\n" +
			"  frames N         run N frames\n" +
			"  show             print what the screen shows\n" +
			"  scene            print the loaded level\n" +
			"  load LEVEL       load a level by build index or name\n" +
			"  spawn NAME       put a copy of a registered prefab (a level script) in the scene\n" +
			"  pause on|off     the application is paused or resumed\n" +
			"  console TEXT     run TEXT as a console command of the local player controller and run a frame\n" +
			"  quit             quit the game";

		public static int SceneIndex(string scene)
		{
			if (string.IsNullOrEmpty(scene)) return Scenes.Boot;
			if (int.TryParse(scene, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index)) return index;
			return PlayerLoop.SceneIndex(scene);
		}

		/// <summary>
		/// Before a frame: the requests that the game's HTTP client has queued for its request thread
		/// are sent and answered (on the device the frames go on while they are; here the frame waits,
		/// so that a run repeats).
		/// </summary>
		static void WaitForRequests()
		{
			var client = UnityEngine.Object.FindObjectOfType<CYRATIA.Unity.Client.HHHttpClient>();
			var lockField = typeof(CYRATIA.Unity.Client.HHHttpClient).GetField("lockRequest", BindingFlags.NonPublic | BindingFlags.Instance);
			var poolField = typeof(CYRATIA.Unity.Client.HHHttpClient).GetField("requestPool", BindingFlags.NonPublic | BindingFlags.Instance);
			var watch = System.Diagnostics.Stopwatch.StartNew();
			int idle = 0;
			// Idle twice a little apart: the request thread takes a job off the queue just before it sends it.
			while (idle < 2 && watch.ElapsedMilliseconds < 15000)
			{
				int queued = 0;
				if (client != null && lockField != null && poolField != null)
					lock (lockField.GetValue(client)) queued = ((ICollection)poolField.GetValue(client)).Count;
				idle = queued == 0 && CYRATIA.Managed.Network.NetHttpClient.InFlight == 0 ? idle + 1 : 0;
				if (idle < 2) Thread.Sleep(1);
			}
		}

		/// <summary>A new player with the game's scenes, the given scene loaded and one frame run.</summary>
		public void Boot(string scene)
		{
			m_out.WriteLine("server " + ServerUrl);
			PlayerLoop.Reset();
			PlayerLoop.BeforeFrame = WaitForRequests;
			// The device's clock goes on by a thirtieth of a second a frame that the start runs (a wait
			// moves it by its seconds), so a plain run keeps the game's clock with it.
			CodeStage.AntiCheat.Detectors.SpeedHackDetector.DeviceClock = () => Time.frameCount / 30.0;
			Scenes.Register();
			m_out.WriteLine("level scripts: " + string.Join(", ", FsmLoader.RegisterLevelScripts()));
			int index = SceneIndex(scene);
			if (index < 0) throw new ArgumentException("no scene named " + scene);
			// A match level is reached through the game: the player boots, and the server answers the
			// world map's Enter with that level's game (its GameClass), as a server that sends the player
			// into that mode would.
			Type game;
			if (Scenes.MatchGames.TryGetValue(index, out game))
			{
				s_server.ScenarioGameClass = game.Name.Substring("HH".Length);
				m_out.WriteLine("the world map's Enter plays " + s_server.ScenarioGameClass);
				index = Scenes.Boot;
			}
			PlayerLoop.LoadScene(index);
			ShowSceneChange();
			PlayerLoop.RunFrame();
			ShowSceneChange();
		}

		int m_shownLevel = -1;

		// The game moved to another level: its number and name.
		void ShowSceneChange()
		{
			if (PlayerLoop.loadedLevel == m_shownLevel) return;
			m_shownLevel = PlayerLoop.loadedLevel;
			m_out.WriteLine("scene " + PlayerLoop.loadedLevel + " " + PlayerLoop.loadedLevelName);
		}

		/// <summary>Carries out one command; false when the game has quit.</summary>
		public bool Execute(string line)
		{
			string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return !PlayerLoop.QuitRequested;
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0].ToLowerInvariant())
			{
				case "click": Click(arg); break;
				case "press":
				case "release": Press(arg, words[0] == "press"); break;
				case "type": Type(arg); break;
				case "key":
					Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					PlayerLoop.RunFrame();
					break;
				case "wait": PlayerLoop.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "frames": PlayerLoop.RunFrames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "show": m_out.Write(Show()); break;
				case "scene": m_out.WriteLine("scene " + PlayerLoop.loadedLevel + " " + PlayerLoop.loadedLevelName); break;
				case "load":
					int index = SceneIndex(arg);
					if (index < 0) m_out.WriteLine("no scene named " + arg);
					else { Application.LoadLevel(index); PlayerLoop.RunFrame(); m_shownLevel = -1; }
					break;
				case "spawn":
					var prefab = Resources.Load<GameObject>(arg);
					if (prefab == null) m_out.WriteLine("no prefab named " + arg);
					else { UnityEngine.Object.Instantiate(prefab).name = arg; PlayerLoop.RunFrame(); }
					break;
				case "pause": PlayerLoop.Pause(arg != "off"); break;
				case "console": Console(arg); break;
				case "quit": Application.Quit(); break;
				case "help": m_out.WriteLine(Help); break;
				default: m_out.WriteLine("unknown command: " + words[0] + " (help lists them)"); break;
			}
			ShowSceneChange();
			return !PlayerLoop.QuitRequested;
		}

		// A click is a tap where the object is: the mouse button goes down there for a frame, and the
		// tap reaches the object as the game's UI delivers it, the OnClick message, unless a collider of
		// a panel of a higher depth covers that place (the UI camera's ray hits that first); with no such
		// object, the open native dialog's button of that label is pressed.
		void Click(string name)
		{
			GameObject target = GameObject.Find(name);
			if (target == null && NPBinding.UI.PressButton(name))
			{
				// A native dialog's button (its label) is pressed.
				PlayerLoop.RunFrame();
				return;
			}
			if (target == null)
			{
				// Else a button of the immediate-mode GUI, by its text.
				if (!GUI.Press(name) && !m_quiet) m_out.WriteLine("nothing active is named " + name);
				return;
			}
			Vector3 at = target.transform.position;
			UICamera.lastEventPosition = Input.mousePosition = new Vector3(Screen.width * 0.5f + at.x, Screen.height * 0.5f + at.y, 0f);
			Input.Press(KeyCode.Mouse0);
			GameObject cover = Cover(target, at);
			if (cover != null && !m_quiet) m_out.WriteLine(name + " is covered by " + cover.name);
			(cover ?? target).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			PlayerLoop.RunFrame();
		}

		// A press on an object (NGUI's OnPress message), held until its release.
		void Press(string name, bool pressed)
		{
			GameObject target = GameObject.Find(name);
			if (target == null) m_out.WriteLine("nothing active is named " + name);
			else { target.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver); PlayerLoop.RunFrame(); }
		}

		// The object whose collider, in a panel above the target's, lies over that place; null when none does.
		static GameObject Cover(GameObject target, Vector3 at)
		{
			int depth = PanelDepth(target);
			foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
			{
				Bounds bounds = collider.bounds;
				if (collider.enabled && PanelDepth(collider.gameObject) > depth && !target.transform.IsChildOf(collider.transform)
					&& at.x >= bounds.min.x && at.x <= bounds.max.x && at.y >= bounds.min.y && at.y <= bounds.max.y)
					return collider.gameObject;
			}
			return null;
		}

		// Whether t is a part of the HUD (a UI helper under its camera) that lies beyond the camera's view: it slid off the screen.
		static bool OffScreen(Transform t)
		{
			Camera camera = t.parent != null ? t.parent.GetComponent<Camera>() : null;
			return camera != null && t.GetComponent<Telnolor.HiddenHeart.HUD.HHUIHelperBase>() != null
				&& (Mathf.Abs(t.localPosition.x) > camera.orthographicSize * camera.aspect + 1f || Mathf.Abs(t.localPosition.y) > camera.orthographicSize + 1f);
		}

		static int PanelDepth(GameObject go)
		{
			UIPanel panel = go.GetComponentInParent<UIPanel>();
			return panel != null ? panel.depth : 0;
		}

		// A console command, as typed into the game's console: the local player controller runs it
		// (on itself, its pawn or the game).
		void Console(string text)
		{
			var pc = NxPlayerController.AllPlayerControllers;
			while (pc != null && !pc.isLocalPlayerController()) pc = pc.NextPC;
			if (pc == null) m_out.WriteLine("no local player controller");
			else if (!pc.ConsoleCommand(text)) m_out.WriteLine("console: nothing runs " + text);
			PlayerLoop.RunFrame();
		}

		// Typing: the input takes the text and Return submits it.
		void Type(string arg)
		{
			string[] parts = arg.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			GameObject target = parts.Length > 0 ? GameObject.Find(parts[0]) : null;
			UIInput input = target != null ? target.GetComponent<UIInput>() : null;
			if (input == null)
			{
				if (!m_quiet) m_out.WriteLine("no active input is named " + (parts.Length > 0 ? parts[0] : ""));
				return;
			}
			input.value = parts.Length > 1 ? parts[1] : "";
			input.Submit();
			PlayerLoop.RunFrame();
		}

		/// <summary>
		/// What the screen shows: the active objects, indented by depth, each with what its widgets
		/// show: a label's text, a button (and whether it can be clicked), a toggle's state, a sprite's
		/// name (a blank sprite's colour when it is not white), a faded widget's alpha, an input's value, a named sprite that a sprite renderer draws (the hit digits, lowest first, and their marks), a pawn's health (its hit reaction or knockback while it plays, and its speed when an effect changed it), the match's state, the HUD's messages, a HUD part slid off the screen, a healing
		/// shrine's pool, the shaken camera's offset, where it views and how wide (what the player controller frames), the camera's effects (grayscale, flash, warning), the world's tint, flash and grayscale (a zone's sprite materials) and what each audio source plays.
		/// </summary>
		public static string Show()
		{
			var sb = new StringBuilder();
			foreach (GameObject go in PlayerLoop.LiveObjects())
				if (go.transform.parent == null && go.activeInHierarchy) Show(go.transform, 0, sb);
			return sb.ToString();
		}

		static void Show(Transform t, int depth, StringBuilder sb)
		{
			sb.Append(' ', depth * 2).Append(t.name);
			foreach (Component c in t.GetComponents<Component>())
			{
				if (c is Telnolor.HiddenHeart.Level.HHHealingShrine shrine) sb.Append(" [pool ").Append(shrine.Health).Append(shrine.enabled ? "]" : ", off]");
				if (c is Behaviour b && !b.enabled) continue;
				if (c is AudioSource audio && audio.isPlaying) sb.Append(" [plays ").Append(audio.clip.name).Append(']');
				if (c is Telnolor.HiddenHeart.Level.HHLevelZoneCreator zone && zone.WorldSpriteMaterials[1] is Material world)
				{
					if (world.color != Color.white) sb.AppendFormat(CultureInfo.InvariantCulture, " [tint {0:0.00} {1:0.00} {2:0.00}]", world.color.r, world.color.g, world.color.b);
					if (world.GetFloat("_FlashAmount") > 0f) sb.AppendFormat(CultureInfo.InvariantCulture, " [flash {0:0.00}]", world.GetFloat("_FlashAmount"));
					if (world.IsKeywordEnabled("GRAYSCALE_FX_ON")) sb.Append(" [grayscale]");
				}
				if (c is UILabel label && label.text.Length > 0) sb.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
				else if (c is UIButton button) sb.Append(button.isEnabled ? " [button]" : " [button, disabled]");
				else if (c is UIToggle toggle) sb.Append(toggle.value ? " [toggle on]" : " [toggle off]");
				else if (c is UISprite sprite && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append(" [sprite ").Append(sprite.spriteName).Append(']');
				else if (c is SpriteRenderer rendered && rendered.sprite != null && rendered.sprite.name.Length > 0) sb.Append(" [sprite ").Append(rendered.sprite.name).Append(']');
				else if (c is UISprite tinted && tinted.color != Color.white) sb.AppendFormat(CultureInfo.InvariantCulture, " [color {0:0.00} {1:0.00} {2:0.00}]", tinted.color.r, tinted.color.g, tinted.color.b);
				else if (c is UIInput input) sb.Append(" [input \"").Append(input.value).Append("\"]");
				else if (c is UnityEngine.UI.Text text && text.text.Length > 0) sb.Append(" \"").Append(text.text).Append('"');
				else if (c is PlayMakerFSM fsm && fsm.Fsm.ActiveState != null) sb.Append(" [fsm ").Append(fsm.Fsm.ActiveState.Name).Append(']');
				else if (c is Telnolor.Core.NxGameInfo game && game.currentState != null && game.currentState.currentState != null) sb.Append(" [state ").Append(game.currentState.currentState).Append(']');
				else if (c is Telnolor.Engine.NxGamePawn pawn) sb.Append(" [hp ").Append(pawn.Health).Append('/').Append(pawn.HealthMax).Append(']');
				if (c is UIWidget faded && faded.alpha < 1f) sb.Append(" [alpha ").Append(faded.alpha.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
				if (c is Telnolor.HiddenHeart.HHGamePawn hit && (hit.SpecialMove == Telnolor.HiddenHeart.HHGamePawn.ESpecialMove.SM_HitReaction || hit.SpecialMove == Telnolor.HiddenHeart.HHGamePawn.ESpecialMove.SM_Knockback)) sb.Append(" [").Append(hit.SpecialMove).Append(']');
				if (c is Telnolor.HiddenHeart.HHGamePawn speeded && speeded.SpeedRateMultiplier != 1f) sb.Append(" [speed x").Append(speeded.SpeedRateMultiplier.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
				else if (c is Telnolor.HiddenHeart.CameraExtend.HHCameraShake) sb.AppendFormat(CultureInfo.InvariantCulture, " [at {0:0.00} {1:0.00}] [view {2:0.00} {3:0.00}, size {4:0.00}]", t.localPosition.x, t.localPosition.y, t.position.x, t.position.y, t.GetComponent<Camera>().orthographicSize);
				else if (c is Telnolor.HiddenHeart.CameraExtend.HHPostProcess post)
				{
					if (post.bGrayscale) sb.Append(" [grayscale]");
					if (post.bFlashEffect) sb.Append(" [flash ").Append(post.FlashAmount.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
					if (post.bWarningFilter) sb.Append(" [warning ").Append(post.WarningColor.a.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
				}
				else if (c is Telnolor.Core.NxHUD hud)
					foreach (var message in hud.LocalMessages)
						if (message != null && message.IsShown) sb.Append(" [message \"").Append(message.StringMessage).Append("\"]");
			}
			if (OffScreen(t)) sb.Append(" [off screen]");
			sb.Append('\n');
			foreach (Transform child in t)
				if (child.gameObject.activeSelf) Show(child, depth + 1, sb);
		}

		/// <summary>
		/// What a player does to reach the lobby, when no command is given: agree to the terms of a
		/// first start, log in as a guest (again, as a new guest, when the server does not know the
		/// saved one), give a nickname when asked, close the notice, and look at the lobby. A step
		/// whose object is not on the screen is left out.
		/// </summary>
		public const string ToLobby =
			"wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\nclick btnOK\nclick btnGuestLogin\nwait 1\n" +
			"type NicknameInput Player\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\nshow\n";

		bool m_quiet;

		/// <summary>Reads commands until they end or the game quits (with none, goes to the lobby: ToLobby); then the game quits.</summary>
		public void Run(TextReader commands)
		{
			string line = commands.ReadLine();
			if (line == null)
			{
				m_quiet = true;
				commands = new StringReader(ToLobby);
				line = commands.ReadLine();
			}
			for (; line != null; line = commands.ReadLine())
			{
				try
				{
					if (!Execute(line)) break;
				}
				catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
				{
					m_out.WriteLine("bad command: " + line.Trim() + " (" + e.Message + ")");
				}
			}
			Application.Quit();
			m_out.WriteLine("quit");
		}
	}
}
