using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Telnolor.AssetBundleHelper;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Game;
using Telnolor.Engine.Message;
using Telnolor.Helper;
using Telnolor.Level;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The rules of the level's game: it reads its options (the world info's NextURL, as
	/// "?Key=Value?Key2=Value2"), loads its packages, makes the players, their pawns, teams and
	/// the replication infos, scores kills, ends the game and tells the players. The match goes
	/// through the states of its state machine (StateMachineBehaviourExClass, an
	/// NxGameInfoStateMachine): WaitForReady, PendingMatch, MatchInProgress, MatchOver.
	/// </summary>
	public class NxGameInfo : NxActor
	{
		/// <summary>
		/// The match's states (NxGameInfoStateMachine.EGameInfoState) as the game's rules write
		/// them: EGameInfoState.MatchOver.
		/// </summary>
		public static class EGameInfoState
		{
			public const NxGameInfoStateMachine.EGameInfoState WaitForReady = NxGameInfoStateMachine.EGameInfoState.WaitForReady;
			public const NxGameInfoStateMachine.EGameInfoState PendingMatch = NxGameInfoStateMachine.EGameInfoState.PendingMatch;
			public const NxGameInfoStateMachine.EGameInfoState MatchInProgress = NxGameInfoStateMachine.EGameInfoState.MatchInProgress;
			public const NxGameInfoStateMachine.EGameInfoState RoundEnded = NxGameInfoStateMachine.EGameInfoState.RoundEnded;
			public const NxGameInfoStateMachine.EGameInfoState MatchOver = NxGameInfoStateMachine.EGameInfoState.MatchOver;
			public const NxGameInfoStateMachine.EGameInfoState EndGame = NxGameInfoStateMachine.EGameInfoState.EndGame;
			public const NxGameInfoStateMachine.EGameInfoState Ended_ShowMatchResult = NxGameInfoStateMachine.EGameInfoState.Ended_ShowMatchResult;
			public const NxGameInfoStateMachine.EGameInfoState InProgress = NxGameInfoStateMachine.EGameInfoState.InProgress;
			public const NxGameInfoStateMachine.EGameInfoState EGameState_MatchGoing = NxGameInfoStateMachine.EGameInfoState.EGameState_MatchGoing;
		}

		// --- classes the game uses ---

		protected virtual Type GameReplicationInfoClass { get { return typeof(NxGameReplicationInfo); } }
		protected virtual Type PlayerControllerClass { get { return typeof(NxPlayerController); } }
		protected virtual Type DefaultPawnClass { get { return typeof(NxGamePawn); } }
		protected virtual Type HUDTypeClass { get { return typeof(NxHUD); } }
		protected virtual Type TeamInfoClass { get { return typeof(NxTeamInfo); } }
		protected virtual Type PlayerReplicationInfoClass { get { return typeof(NxPlayerReplicationInfo); } }
		/// <summary>The squad AI a team gets (none in the base game).</summary>
		public virtual Type SquadAIClass { get { return null; } }
		/// <summary>The state machine of the match.</summary>
		public override Type StateMachineBehaviourExClass { get { return typeof(NxGameInfoStateMachine); } }
		/// <summary>Full names of the localized message classes of game and death messages.</summary>
		protected virtual string GameMessageClassName { get { return string.Empty; } }
		protected virtual string DeathMessageClassName { get { return string.Empty; } }

		// --- settings ([NxConfig] fields are read from the game's settings; options override) ---

		[NxConfig]
		public string[] StartupPackages;
		/// <summary>The damage type file, in the StreamingAssets folder.</summary>
		[NxConfig]
		protected string DamageTypeFilename = string.Empty;
		[NxConfig]
		public int MaxLives;
		[NxConfig]
		public int GoalScore;
		/// <summary>The match's time limit in seconds (0: none).</summary>
		[NxConfig]
		public int TimeLimit;
		[NxConfig]
		public bool bDelayedStart;
		[NxConfig]
		public int DefaultCountDown = 3;
		[NxConfig]
		public bool bPlayersMustBeReady;
		/// <summary>Whether the game is played in teams (OnSameTeam is false for everyone otherwise).</summary>
		[NxConfig]
		public bool isTeamGame = true;
		/// <summary>The difficulty of the game's bots (1: normal; higher is harder).</summary>
		[NxConfig]
		public float GameDifficulty = 1f;
		[NxConfig]
		public float DefaultGameSpeed = 1f;

		// --- the match ---

		public bool bLoadedStartupPackage { get; set; }
		public bool bLoadedPreloadAsset { get; set; }
		public bool bTryLoadPreloadAsset { get; set; }
		public bool bWaitingToStartMatch;
		public bool bStartedCountDown;
		public int CountDown;
		public bool bGameEnded;
		public bool bOverTime;
		public bool gamePaused;
		/// <summary>The options the game was started with.</summary>
		public string GameOptions = string.Empty;

		public virtual bool IsDelayedStart { get { return bDelayedStart; } }

		/// <summary>The match's shared state (the world info's GRI too).</summary>
		public NxGameReplicationInfo GameReplicationInfo;

		/// <summary>The first of the game's mutators; each passes on to its NextMutator.</summary>
		public NxMutator BaseMutator;

		/// <summary>The player starts of the level.</summary>
		public List<NxPlayerStart> PlayerStarts = new List<NxPlayerStart>();

		/// <summary>The game's localized message classes, one instance each, by full class name.</summary>
		protected readonly Dictionary<string, NxLocalizedMessage> LocalizedMessageInstances = new Dictionary<string, NxLocalizedMessage>();

		/// <summary>The scene's camera, kept once found.</summary>
		public static Camera cacheSceneCamera;

		/// <summary>The world's random source.</summary>
		public static UnityRandom Random { get { return NxWorldInfo.Random; } }

		NxSinglyLinkedList<NxTeamInfo> m_Teams;
		// The deaths on each team (by another's hand or their own), by team index: the goal score's count.
		readonly Dictionary<byte, int> m_TeamDeaths = new Dictionary<byte, int>();
		StateMachineBehaviourEx m_StateMachine;
		float m_GameSpeed = 1f;

		/// <summary>The game's state machine (its current state is the match's state).</summary>
		public StateMachineBehaviourEx currentState { get { return m_StateMachine; } }

		// --- life ---

		protected override void OnAwake()
		{
			base.OnAwake();

			NxWorldInfo world = WorldInfo;
			if (world != null)
				world.GameInfo = this;

			Type machineClass = StateMachineBehaviourExClass;
			if (machineClass != null && typeof(StateMachineBehaviourEx).IsAssignableFrom(machineClass))
			{
				m_StateMachine = (StateMachineBehaviourEx)gameObject.AddComponent(machineClass);
				m_StateMachine.SetOwner(this);
			}

			m_GameSpeed = DefaultGameSpeed;
			LoadDamageType();

			string error = string.Empty;
			InitGame(world != null ? world.NextURL : string.Empty, ref error);
			if (!string.IsNullOrEmpty(error))
				Debug.LogError(GetType().Name + ".InitGame: " + error);

			SpawnGameReplicationInfo();
			if (GameReplicationInfo != null)
			{
				GameReplicationInfo.GameClass = GetType();
				GameReplicationInfo.SetTimeLimit(TimeLimit);
				if (world != null)
					world.GRI = GameReplicationInfo;
			}
		}

		/// <summary>A match begins waiting for its level to be ready.</summary>
		public override object InitialState { get { return NxGameInfoStateMachine.EGameInfoState.WaitForReady; } }

		/// <summary>The match begins with its first state (InitialState).</summary>
		protected override void OnStart()
		{
			base.OnStart();
			if (m_StateMachine != null && m_StateMachine.currentState == null && InitialState != null)
				GotoState(InitialState);
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (GameReplicationInfo != null && !gamePaused)
				GameReplicationInfo.Tick(deltaTime);
		}

		public override void OnDestroy()
		{
			if (m_StateMachine != null)
				Destroy(m_StateMachine);
			if (GameReplicationInfo != null)
			{
				if (WorldInfo != null && WorldInfo.GRI == GameReplicationInfo)
					WorldInfo.GRI = null;
				Destroy(GameReplicationInfo);
			}
			for (var team = m_Teams; team != null; team = team.Next)
				if (team.Node != null)
					Destroy(team.Node);
			m_Teams = null;
			if (Time.timeScale != 1f && m_GameSpeed != 1f)
				Time.timeScale = 1f;
			base.OnDestroy();
		}

		// --- options ("?Key=Value?Key2=Value2") ---

		/// <summary>
		/// Takes the next option off Options: the text up to the next separator, without the
		/// separators before it. False when none is left.
		/// </summary>
		public static bool GrabOption(ref string Options, ref string Result, char Separator = '?')
		{
			Result = string.Empty;
			if (string.IsNullOrEmpty(Options))
				return false;
			int start = 0;
			while (start < Options.Length && Options[start] == Separator)
				++start;
			if (start >= Options.Length)
			{
				Options = string.Empty;
				return false;
			}
			int end = Options.IndexOf(Separator, start);
			if (end < 0)
			{
				Result = Options.Substring(start);
				Options = string.Empty;
			}
			else
			{
				Result = Options.Substring(start, end - start);
				Options = Options.Substring(end);
			}
			return true;
		}

		/// <summary>Splits "Key=Value" (a pair without '=' is a key with an empty value).</summary>
		public static void GetKeyValue(string Pair, ref string Key, ref string Value)
		{
			if (string.IsNullOrEmpty(Pair))
			{
				Key = string.Empty;
				Value = string.Empty;
				return;
			}
			int equals = Pair.IndexOf('=');
			if (equals < 0)
			{
				Key = Pair.Trim();
				Value = string.Empty;
			}
			else
			{
				Key = Pair.Substring(0, equals).Trim();
				Value = Pair.Substring(equals + 1).Trim();
			}
		}

		/// <summary>Whether Options has the option InKey (keys are compared without case).</summary>
		public static bool HasOption(string Options, string InKey, char Separator = '?')
		{
			string value;
			return FindOption(Options, InKey, Separator, out value);
		}

		/// <summary>The value of the option InKey, or an empty string.</summary>
		public static string ParseOption(string Options, string InKey, char Separator = '?')
		{
			string value;
			return FindOption(Options, InKey, Separator, out value) ? value : string.Empty;
		}

		public static int GetIntOption(string Options, string ParseString, int CurrentValue = 0, char Separator = '?')
		{
			string value = ParseOption(Options, ParseString, Separator);
			if (string.IsNullOrEmpty(value))
				return CurrentValue;
			int result;
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			float asFloat;
			if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out asFloat))
				return (int)asFloat;
			return CurrentValue;
		}

		public static float GetFloatOption(string Options, string ParseString, float CurrentValue = 0f, char Separator = '?')
		{
			string value = ParseOption(Options, ParseString, Separator);
			float result;
			if (!string.IsNullOrEmpty(value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return CurrentValue;
		}

		/// <summary>
		/// The option as a flag: "true"/"false", or a number (0 is false); a key with no value is
		/// true. CurrentValue when the option is absent or unreadable.
		/// </summary>
		public static bool GetBoolOption(string Options, string ParseString, bool CurrentValue, char Separator = '?')
		{
			string value;
			if (!FindOption(Options, ParseString, Separator, out value))
				return CurrentValue;
			if (string.IsNullOrEmpty(value))
				return true;
			bool flag;
			if (bool.TryParse(value, out flag))
				return flag;
			float number;
			if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return number != 0f;
			return CurrentValue;
		}

		static bool FindOption(string Options, string InKey, char Separator, out string Value)
		{
			Value = string.Empty;
			if (string.IsNullOrEmpty(Options) || string.IsNullOrEmpty(InKey))
				return false;
			string rest = Options, pair = string.Empty, key = string.Empty, value = string.Empty;
			while (GrabOption(ref rest, ref pair, Separator))
			{
				GetKeyValue(pair, ref key, ref value);
				if (string.Equals(key, InKey, StringComparison.OrdinalIgnoreCase))
				{
					Value = value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the game's options: MaxLives, GoalScore, TimeLimit, GameDifficulty, GameSpeed,
		/// bDelayedStart, CountDown, RandomSeed (gives the world a random source of that seed).
		/// </summary>
		public virtual void InitGame(string Options, ref string ErrorMessage)
		{
			GameOptions = Options ?? string.Empty;
			MaxLives = Mathf.Max(0, GetIntOption(Options, "MaxLives", MaxLives));
			GoalScore = Mathf.Max(0, GetIntOption(Options, "GoalScore", GoalScore));
			TimeLimit = Mathf.Max(0, GetIntOption(Options, "TimeLimit", TimeLimit));
			GameDifficulty = Mathf.Max(0.01f, GetFloatOption(Options, "GameDifficulty", GameDifficulty));
			DefaultGameSpeed = Mathf.Max(0f, GetFloatOption(Options, "GameSpeed", DefaultGameSpeed));
			bDelayedStart = GetBoolOption(Options, "bDelayedStart", bDelayedStart);
			DefaultCountDown = GetIntOption(Options, "CountDown", DefaultCountDown);
			if (HasOption(Options, "RandomSeed"))
				NxWorldInfo.Random = new UnityRandom(GetIntOption(Options, "RandomSeed", 0));
			string mutators = ParseOption(Options, "Mutator");
			if (!string.IsNullOrEmpty(mutators))
				foreach (string mutatorClass in mutators.Split(','))
					AddMutator(mutatorClass.Trim());
		}

		/// <summary>Adds a mutator of that class (full name) to the game's chain.</summary>
		public void AddMutator(string mutatorClassName)
		{
			Type mutatorClass = string.IsNullOrEmpty(mutatorClassName) ? null : mutatorClassName.GetTypeClass();
			if (mutatorClass == null || mutatorClass.IsAbstract || !typeof(NxMutator).IsAssignableFrom(mutatorClass))
			{
				Debug.LogWarning("NxGameInfo: " + mutatorClassName + " is not a mutator class.");
				return;
			}
			var mutator = (NxMutator)ScriptableObject.CreateInstance(mutatorClass);
			if (BaseMutator == null)
				BaseMutator = mutator;
			else
				BaseMutator.AddMutator(mutator);
		}

		// --- loading ---

		/// <summary>Loads the game's startup packages; bLoadedStartupPackage when done.</summary>
		public virtual IEnumerator StartupPackage()
		{
			bLoadedStartupPackage = false;
			if (StartupPackages != null && StartupPackages.Length > 0)
			{
				NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;
				assetLoader.EnqueueLoadAssets(StartupPackages, EAssetPackageFlag.Startup);
				while (!assetLoader.IsLoadCompleted)
					yield return null;
			}
			bLoadedStartupPackage = true;
		}

		/// <summary>Loads what the match needs before it starts (nothing in the base game); bLoadedPreloadAsset when done.</summary>
		public virtual IEnumerator PreloadPackage()
		{
			bTryLoadPreloadAsset = true;
			bLoadedPreloadAsset = true;
			yield break;
		}

		/// <summary>Reads the damage types of DamageTypeFilename into the world info.</summary>
		protected virtual void LoadDamageType()
		{
			if (!string.IsNullOrEmpty(DamageTypeFilename) && WorldInfo != null)
				WorldInfo.CreatetDamageTypeManager(System.IO.Path.Combine(Application.streamingAssetsPath, DamageTypeFilename));
		}

		protected virtual void SpawnGameReplicationInfo()
		{
			Type griClass = GameReplicationInfoClass;
			if (griClass == null || !typeof(NxGameReplicationInfo).IsAssignableFrom(griClass))
				griClass = typeof(NxGameReplicationInfo);
			GameReplicationInfo = (NxGameReplicationInfo)ScriptableObject.CreateInstance(griClass);
		}

		/// <summary>Makes the game's localized message instances (the game's classes decide which).</summary>
		protected virtual void CreateLocalizedMessageInstance()
		{
			AddLocalizedMessageInstance(GameMessageClassName);
			AddLocalizedMessageInstance(DeathMessageClassName);
		}

		protected NxLocalizedMessage AddLocalizedMessageInstance(string className)
		{
			if (string.IsNullOrEmpty(className))
				return null;
			NxLocalizedMessage message;
			if (LocalizedMessageInstances.TryGetValue(className, out message))
				return message;
			Type type = className.GetTypeClass();
			if (type == null || type.IsAbstract || !typeof(NxLocalizedMessage).IsAssignableFrom(type))
				return null;
			message = (NxLocalizedMessage)Activator.CreateInstance(type);
			LocalizedMessageInstances.Add(type.FullName, message);
			return message;
		}

		// --- states (the game's state machine) ---

		public void GotoState(object newState)
		{
			if (m_StateMachine != null)
				m_StateMachine.GotoState(newState);
		}

		public void PushState(object newState)
		{
			if (m_StateMachine != null)
				m_StateMachine.PushState(newState);
		}

		public void PopState()
		{
			if (m_StateMachine != null)
				m_StateMachine.PopState();
		}

		public void PopState(object state)
		{
			if (m_StateMachine != null)
				m_StateMachine.PopState(state);
		}

		public bool PushStateExt(object newState)
		{
			return m_StateMachine != null && m_StateMachine.PushStateExt(newState);
		}

		public bool PopStateExt(object state)
		{
			return m_StateMachine != null && m_StateMachine.PopStateExt(state);
		}

		public bool IsInState(object state)
		{
			return m_StateMachine != null && m_StateMachine.IsInState(state);
		}

		/// <summary>The match's current state, or null.</summary>
		public object GetState()
		{
			return m_StateMachine != null ? m_StateMachine.currentState : null;
		}

		/// <summary>Whether the match runs: it has begun, is not over and its state does not ignore this.</summary>
		public virtual bool MatchIsInProgress()
		{
			if (bGameEnded || bWaitingToStartMatch)
				return false;
			if (m_StateMachine != null && m_StateMachine.IsIgnoreMethod("MatchIsInProgress"))
				return false;
			return GameReplicationInfo == null || GameReplicationInfo.bMatchHasBegun;
		}

		// --- game speed ---

		public float GameSpeed { get { return m_GameSpeed; } }

		/// <summary>Sets the speed of game time (Time.timeScale); 0 stops it.</summary>
		public virtual void SetGameSpeed(float newSpeed)
		{
			m_GameSpeed = Mathf.Max(0f, newSpeed);
			Time.timeScale = m_GameSpeed;
		}

		public virtual void ResetGameSpeed()
		{
			SetGameSpeed(DefaultGameSpeed);
		}

		public virtual float GetGravityY()
		{
			return Physics2D.gravity.y;
		}

		public virtual Vector3 GetGravity()
		{
			return new Vector3(0f, GetGravityY(), 0f);
		}

		// --- players ---

		/// <summary>Makes the players' controllers of the match (the local player's in the base game).</summary>
		public virtual void CreatePlayerController()
		{
			if (PlayerControllerClass == null)
				return;
			NxController controller = CreateDefaultController(PlayerControllerClass);
			if (controller != null)
				Login(controller);
		}

		/// <summary>A controller of that class, out of the way until it gets a pawn.</summary>
		public NxController CreateDefaultController(Type ControllerClass)
		{
			if (ControllerClass == null || !typeof(NxController).IsAssignableFrom(ControllerClass))
				return null;
			return NxHelper.SpawnLocal<NxController>(ControllerClass, NxHelper.outOfTheWay, Quaternion.identity, null);
		}

		/// <summary>A player joins: it gets its replication info and HUD.</summary>
		public virtual void Login(NxController Controller)
		{
			Login(Controller, NetworkViewID.unassigned);
		}

		public virtual void Login(NxController Controller, NetworkViewID pawnViewID)
		{
			if (Controller == null)
				return;
			if (Controller.PlayerReplicationInfo == null)
				Controller.CreatePRI(pawnViewID);
			if (Controller.PlayerReplicationInfo != null)
			{
				Controller.PlayerReplicationInfo.NumLives = MaxLives;
				Controller.PlayerReplicationInfo.bWaitingPlayer = !MatchIsInProgress();
				NxPlayerReplicationInfo.AddActivePRI(Controller.PlayerReplicationInfo);
			}
			GenericPlayerInitialization(Controller);
		}

		/// <summary>Gives a player controller its HUD.</summary>
		public virtual void GenericPlayerInitialization(NxController C)
		{
			var PC = C as NxPlayerController;
			if (PC != null)
				PC.SetHUD(HUDTypeClass);
		}

		/// <summary>The match starts: players and bots get their pawns.</summary>
		public virtual void StartMatch()
		{
			bWaitingToStartMatch = false;
			bStartedCountDown = false;
			if (GameReplicationInfo != null)
				GameReplicationInfo.StartMatch();
			if (WorldInfo != null)
				WorldInfo.bStartup = true;

			StartHumans();
			StartBots();

			// Every pawn, its items and every squad learn that the match starts (the items' timers and
			// the plans wait for it).
			for (NxGamePawn P = NxGamePawn.AllPawns; P != null; P = P.NextPawn)
			{
				P.MatchStarting();
				if (P.InvManager != null)
					P.InvManager.MatchStarting();
			}
			var squads = new System.Collections.Generic.HashSet<NxSquadAI>();
			for (NxAIController B = NxAIController.AllAIControllers; B != null; B = B.NextBot)
				if (B.Squad != null && squads.Add(B.Squad))
					B.Squad.MatchStarting();

			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				if (C.PlayerReplicationInfo != null)
				{
					C.PlayerReplicationInfo.bWaitingPlayer = false;
					C.PlayerReplicationInfo.StartTime = (int)Time.time;
				}
			}
			GotoState(NxGameInfoStateMachine.EGameInfoState.MatchInProgress);
		}

		/// <summary>The human players without a pawn get one.</summary>
		public virtual void StartHumans()
		{
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				if (C as NxPlayerController && C.Pawn == null)
				{
					if (bGameEnded)
						return;
					RestartPlayer(C, NetworkViewID.unassigned);
				}
			}
		}

		/// <summary>The bots that play (bIsPlayer) without a pawn get one.</summary>
		public virtual void StartBots()
		{
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				if (C.bIsPlayer && C as NxAIController && C.Pawn == null)
				{
					if (bGameEnded)
						return;
					RestartPlayer(C, NetworkViewID.unassigned);
					if (C.Pawn != null && C.GetTeam() != null)
						C.GetTeam().AddTeamMember();
				}
			}
		}

		/// <summary>Restarts the player at a player start (the first free one of its team).</summary>
		public virtual void RestartPlayer(NxController NewPlayer, NetworkViewID PawnNetViewID)
		{
			if (NewPlayer == null)
				return;
			NxPlayerStart start = FindPlayerStart(NewPlayer, NewPlayer.GetTeamNum());
			Vector3 location = start != null ? start.Location : NewPlayer.Location;
			Quaternion rotation = start != null ? start.Rotation : Quaternion.identity;
			RestartPlayer(NewPlayer, location, rotation, PawnNetViewID);
		}

		/// <summary>Gives the player a pawn at that spot, possesses it and sets it up.</summary>
		public virtual void RestartPlayer(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation, NetworkViewID PawnNetViewID)
		{
			if (NewPlayer == null || (m_StateMachine != null && m_StateMachine.IsIgnoreMethod("RestartPlayer")))
				return;
			var machine = m_StateMachine as NxGameInfoStateMachine;
			if (machine != null && machine.RestartPlayerEx(NewPlayer, StartSpotLocation, StartSpotRotation, PawnNetViewID))
				return;

			if (NewPlayer.Pawn == null)
				NewPlayer.Pawn = SpawnDefaultPawnFor(NewPlayer, StartSpotLocation, StartSpotRotation);
			if (NewPlayer.Pawn == null)
			{
				NewPlayer.GotoState(NxControllerStateMachine.EControllerState.Inactive);
				return;
			}
			NewPlayer.Pawn.SetLocation(StartSpotLocation);
			NewPlayer.SetLocation(StartSpotLocation);
			NewPlayer.Pawn.LastStartTime = Time.time;
			NewPlayer.Possess(NewPlayer.Pawn);
			AddDefaultInventory(NewPlayer.Pawn);
			SetPlayerDefaults(NewPlayer.Pawn);
		}

		/// <summary>The pawn class of a player (DefaultPawnClass in the base game).</summary>
		public virtual Type GetDefaultPlayerClass(NxController C)
		{
			return DefaultPawnClass;
		}

		/// <summary>A new pawn of the player's class at that spot.</summary>
		public virtual NxGamePawn SpawnDefaultPawnFor(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation)
		{
			Type pawnClass = GetDefaultPlayerClass(NewPlayer);
			if (pawnClass == null || !typeof(NxGamePawn).IsAssignableFrom(pawnClass))
				return null;
			return NxHelper.SpawnLocal<NxGamePawn>(pawnClass, StartSpotLocation, StartSpotRotation, NewPlayer);
		}

		/// <summary>The level's player start for a team: one of that team, else any.</summary>
		public virtual NxPlayerStart FindPlayerStart(NxController Player, byte InTeam)
		{
			if (PlayerStarts.Count == 0)
				PlayerStarts.AddRange(FindObjectsOfType<NxPlayerStart>());
			NxPlayerStart any = null;
			for (int i = 0; i < PlayerStarts.Count; ++i)
			{
				NxPlayerStart start = PlayerStarts[i];
				if (start == null || !start.bEnabled)
					continue;
				if (start.TeamIndex == InTeam)
					return start;
				if (any == null)
					any = start;
			}
			return any;
		}

		public virtual void AddDefaultInventory(NxGamePawn PlayerPawn)
		{
			if (PlayerPawn != null)
				PlayerPawn.AddDefaultInventory();
		}

		/// <summary>The game's mutators set up the new pawn.</summary>
		public virtual void SetPlayerDefaults(NxGamePawn PlayerPawn)
		{
			if (PlayerPawn != null && BaseMutator != null)
				BaseMutator.ModifyPlayer(PlayerPawn);
		}

		/// <summary>A dead pawn's inventory is thrown away.</summary>
		public virtual void DiscardInventory(NxGamePawn Other, NxController Killer)
		{
			if (Other != null && Other.InvManager != null)
				Other.InvManager.DiscardInventory();
		}

		// --- teams ---

		/// <summary>The team of that index, made when it does not exist yet.</summary>
		public virtual NxTeamInfo CreateTeam(int TeamIndex)
		{
			NxTeamInfo team = GetTeam(TeamIndex);
			if (team != null)
				return team;
			Type teamClass = TeamInfoClass;
			if (teamClass == null || !typeof(NxTeamInfo).IsAssignableFrom(teamClass))
				teamClass = typeof(NxTeamInfo);
			team = (NxTeamInfo)ScriptableObject.CreateInstance(teamClass);
			team.Initialize(TeamIndex);
			m_Teams = m_Teams == null ? new NxSinglyLinkedList<NxTeamInfo>() { Node = team } : m_Teams.Add(team);
			return team;
		}

		/// <summary>The team of that index, or null.</summary>
		public NxTeamInfo GetTeam(int TeamIndex)
		{
			for (var it = m_Teams; it != null; it = it.Next)
				if (it.Node != null && it.Node.TeamIndex == TeamIndex)
					return it.Node;
			return null;
		}

		/// <summary>The game's teams.</summary>
		public NxSinglyLinkedList<NxTeamInfo> GetTeams()
		{
			return m_Teams;
		}

		/// <summary>Whether the two are on one team (never in a game without teams).</summary>
		public virtual bool OnSameTeam(IActor A, IActor B)
		{
			if (!isTeamGame || A == null || B == null)
				return false;
			byte teamA = A.GetTeamNum();
			return teamA != 255 && teamA == B.GetTeamNum();
		}

		public virtual bool OnSameTeam(ITeamInfo A, ITeamInfo B)
		{
			if (!isTeamGame || A == null || B == null)
				return false;
			byte teamA = A.GetTeamNum();
			return teamA != 255 && teamA == B.GetTeamNum();
		}

		/// <summary>Whether the replication info's player and B are on one team (by the game's rules for teams).</summary>
		public bool OnSameTeam(NxPlayerReplicationInfo A, IActor B)
		{
			if (A == null || B == null)
				return false;
			return OnSameTeam(new TeamNumber(A.GetTeamNum()), new TeamNumber(B.GetTeamNum()));
		}

		/// <summary>Whether B is on team A (or on its side, by the game's rules for teams).</summary>
		public bool OnSameTeam(NxTeamInfo A, IActor B)
		{
			if (A == null || B == null)
				return false;
			return OnSameTeam(A, new TeamNumber(B.GetTeamNum()));
		}

		// A team index as a team, for the rules of OnSameTeam(ITeamInfo, ITeamInfo).
		sealed class TeamNumber : ITeamInfo
		{
			readonly byte m_TeamNum;
			public TeamNumber(byte teamNum) { m_TeamNum = teamNum; }
			public byte GetTeamNum() { return m_TeamNum; }
		}

		// --- damage and death ---

		/// <summary>Lets the game's rules and mutators change the damage (the base game leaves it).</summary>
		public virtual void ReduceDamage(ref int Damage, NxGamePawn injured, NxController instigatedBy, Vector3 HitLocation, ref Vector3 Momentum, string DamageType, NxActor DamageCauser)
		{
			if (Damage < 0)
				Damage = 0;
			if (BaseMutator != null)
				BaseMutator.NetDamage(ref Damage, injured, instigatedBy, HitLocation, ref Momentum, DamageType, DamageCauser);
		}

		/// <summary>Whether something keeps the pawn from dying (its mutators may).</summary>
		public virtual bool PreventDeath(NxGamePawn KilledPawn, NxController Killer, string damageType, Vector3 HitLocation)
		{
			return BaseMutator != null && BaseMutator.PreventDeath(KilledPawn, Killer, damageType, HitLocation);
		}

		/// <summary>A pawn was killed: the death is counted and scored and the players are told.</summary>
		public virtual void Killed(NxController Killer, NxController KilledPlayer, NxGamePawn KilledPawn, string damageType)
		{
			if (m_StateMachine != null && m_StateMachine.IsIgnoreMethod("Killed"))
				return;
			if (KilledPlayer != null && KilledPlayer.bIsPlayer && KilledPlayer.PlayerReplicationInfo != null)
				KilledPlayer.PlayerReplicationInfo.Deaths += 1;
			BroadcastDeathMessage(Killer, KilledPlayer, damageType);
			if (KilledPlayer != null)
				ScoreKill(Killer, KilledPlayer);
			DiscardInventory(KilledPawn, Killer);
			NotifyKilled(Killer, KilledPlayer, KilledPawn, damageType);
		}

		/// <summary>Every controller hears of the kill.</summary>
		protected virtual void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageType)
		{
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
				C.NotifyKilled(Killer, Killed, KilledPawn, damageType);
		}

		/// <summary>Tells every player of the death (the game's death message).</summary>
		protected virtual void BroadcastDeathMessage(NxController Killer, NxController Other, string damageType)
		{
			BroadcastLocalized(DeathMessageClassName, 0, Killer != null ? Killer.PlayerReplicationInfo : null, Other != null ? Other.PlayerReplicationInfo : null, damageType);
		}

		/// <summary>
		/// The killer scores (a suicide costs the killed player a point), the mutators hear of
		/// it and the score is checked against the goal.
		/// </summary>
		protected virtual void ScoreKill(NxController Killer, NxController Other)
		{
			if (Killer == Other || Killer == null)
			{
				if (Other != null && Other.PlayerReplicationInfo != null)
					Other.PlayerReplicationInfo.Score -= 1f;
			}
			else if (Killer.PlayerReplicationInfo != null)
			{
				Killer.PlayerReplicationInfo.Score += 1f;
				Killer.PlayerReplicationInfo.Kills += 1;
			}
			ModifyScoreKill(Killer, Other);
			if (Killer != null || MaxLives > 0)
				CheckScore(Killer != null ? Killer.PlayerReplicationInfo : null);
		}

		/// <summary>The death is counted on the killed's team (for the goal score) and the mutators hear of the kill.</summary>
		protected virtual void ModifyScoreKill(NxController Killer, NxController Other)
		{
			if (Other != null)
			{
				int deaths;
				m_TeamDeaths.TryGetValue(Other.GetTeamNum(), out deaths);
				m_TeamDeaths[Other.GetTeamNum()] = deaths + 1;
			}
			if (BaseMutator != null)
				BaseMutator.ScoreKill(Killer, Other);
		}

		/// <summary>
		/// Ends the game when a team has beaten the goal score of its enemies (every enemy of the map: the
		/// deaths on the teams not on its side, by its hand or their own), or a scorer with no team has
		/// killed that many; true when it did. The goal is kills, so its reason is KillThemAll, which the
		/// game's match ends report as MRT_Killed_All_Enemy.
		/// </summary>
		protected virtual bool CheckScore(NxPlayerReplicationInfo Scorer)
		{
			if (Scorer == null || GoalScore <= 0)
				return false;
			if (Scorer.GetTeam() == null && Scorer.Kills >= GoalScore)
			{
				EndGame(Scorer, "KillThemAll");
				return true;
			}
			for (var it = m_Teams; it != null; it = it.Next)
			{
				NxTeamInfo team = it.Node;
				int beaten = 0;
				foreach (KeyValuePair<byte, int> deaths in m_TeamDeaths)
					if (!OnSameTeam(team, new TeamNumber(deaths.Key)))
						beaten += deaths.Value;
				if (team != null && beaten >= GoalScore)
				{
					// The winner is the scorer, or a player of the team when its enemy's own death beat the goal.
					NxPlayerReplicationInfo winner = Scorer;
					for (NxPlayerReplicationInfo PRI = NxPlayerReplicationInfo.ActivePlayerReplicationInfos; winner.GetTeam() != team && PRI != null; PRI = PRI.NextPRI)
						winner = PRI.GetTeam() == team ? PRI : winner;
					EndGame(winner, "KillThemAll");
					return true;
				}
			}
			return false;
		}

		// --- the end ---

		/// <summary>
		/// Ends the game for that reason when CheckEndGame agrees (else it goes on in overtime):
		/// the match is over and its state MatchOver.
		/// </summary>
		public virtual void EndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			if (bGameEnded)
				return;
			if (!CheckEndGame(Winner, Reason))
			{
				bOverTime = true;
				return;
			}
			PerformEndGameHandling();
			bGameEnded = true;
			if (WorldInfo != null)
				WorldInfo.bStartup = false;
			if (!IsInState(NxGameInfoStateMachine.EGameInfoState.MatchOver))
				GotoState(NxGameInfoStateMachine.EGameInfoState.MatchOver);
		}

		/// <summary>Whether the game may end (the mutators may keep it going); tells every controller it ended.</summary>
		public virtual bool CheckEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			if (CheckModifiedEndGame(Winner, Reason))
				return false;
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
				C.GameHasEnded(Winner, false);
			return true;
		}

		/// <summary>True when the mutators keep the game from ending.</summary>
		public virtual bool CheckModifiedEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			return BaseMutator != null && !BaseMutator.CheckEndGame(Winner, Reason);
		}

		/// <summary>The match's shared state records the end.</summary>
		public virtual void PerformEndGameHandling()
		{
			if (GameReplicationInfo != null)
				GameReplicationInfo.EndGame();
		}

		// --- messages ---

		/// <summary>Sends the localized message of that class to every player.</summary>
		public void BroadcastLocalized(string MessageClassName, int Switch, NxPlayerReplicationInfo RelatedPRI_1 = null, NxPlayerReplicationInfo RelatedPRI_2 = null, string OptionalObject = null)
		{
			NxLocalizedMessage message = AddLocalizedMessageInstance(MessageClassName);
			if (message == null)
				return;
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				var PC = C as NxPlayerController;
				if (PC != null)
					message.ClientReceive(PC, Switch, RelatedPRI_1, RelatedPRI_2, OptionalObject);
			}
		}

		/// <summary>Sends the game's message (GameMessageClassName) to every player.</summary>
		public void BroadcastGameMessage(int Switch, NxPlayerReplicationInfo RelatedPRI_1 = null, NxPlayerReplicationInfo RelatedPRI_2 = null, string OptionalObject = null)
		{
			BroadcastLocalized(GameMessageClassName, Switch, RelatedPRI_1, RelatedPRI_2, OptionalObject);
		}
	}
}
