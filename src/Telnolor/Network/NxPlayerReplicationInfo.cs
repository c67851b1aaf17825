using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.Network
{
	/// <summary>
	/// What the game knows of one player or bot: name, id, team, score, lives, health and the
	/// named statistics of the match. Every record is in one of two lists: the active one (its
	/// owner is in play) or the inactive one (kept for later, e.g. the pawns of a level zone that
	/// has not started yet); AddActivePRI and AddInactivePRI move a record between them. The game
	/// may take a record for its player as an actor (IActor): it is where its owner is, on its team.
	/// </summary>
	public class NxPlayerReplicationInfo : ScriptableObject, IActor
	{
		/// <summary>This replication info's method of that name as a T delegate (e.g. a HUD's value source), or null.</summary>
		public T FindFunction<T>(string name) where T : class
		{
			return StateMachineBehaviourEx.BindFunction<T>(this, name);
		}

		static NxPlayerReplicationInfo s_Active;
		static NxPlayerReplicationInfo s_Inactive;

		/// <summary>The first record of the active list; follow NextPRI.</summary>
		public static NxPlayerReplicationInfo ActivePlayerReplicationInfos { get { return s_Active; } }
		/// <summary>The first record of the inactive list; follow NextPRI.</summary>
		public static NxPlayerReplicationInfo InactivePlayerReplicationInfos { get { return s_Inactive; } }

		/// <summary>The next record of the list this one is in.</summary>
		public NxPlayerReplicationInfo NextPRI { get; private set; }

		/// <summary>The player's id (the character's or pawn's unique id).</summary>
		public long PlayerID;
		public string PlayerName = string.Empty;
		public NxTeamInfo Team;
		public float Score;
		public int Kills;
		public int Deaths;
		public int NumLives;
		public bool bOutOfLives;
		public bool bBot;
		public bool bIsSpectator;
		/// <summary>Waiting for the match to start, and ready to play when it does.</summary>
		public bool bWaitingPlayer;
		public bool bReadyToPlay;
		/// <summary>When the player came into play (seconds).</summary>
		public int StartTime;
		public int Health;
		public int HealthMax;

		readonly Dictionary<string, int> m_Stats = new Dictionary<string, int>();

		/// <summary>The actor the record is for (its controller).</summary>
		public NxActor Owner { get; private set; }
		/// <summary>The controller of the player (the owner); setting it sets the owner.</summary>
		public NxController Controller { get { return Owner as NxController; } set { Owner = value; } }

		public virtual void SetOwner(NxActor owner)
		{
			Owner = owner;
			var controller = owner as NxController;
			if (controller != null)
			{
				// The record is its controller's from now on.
				controller.PlayerReplicationInfo = this;
				bBot = controller is NxAIController;
			}
		}

		public virtual void SetName(string newName)
		{
			PlayerName = newName ?? string.Empty;
		}

		public virtual void SetTeam(NxTeamInfo newTeam)
		{
			Team = newTeam;
		}

		public NxTeamInfo GetTeam()
		{
			return Team;
		}

		public byte GetTeamNum()
		{
			return Team != null ? Team.GetTeamNum() : (byte)255;
		}

		// --- the record as an actor: its owner's place, its team ---

		public Transform GetTransform() { return Owner != null ? Owner.GetTransform() : null; }
		public Vector3 GetLocation() { return Owner != null ? Owner.GetLocation() : Vector3.zero; }
		public void SetLocation(Vector3 newLocation) { if (Owner != null) Owner.SetLocation(newLocation); }
		public Quaternion GetRotation() { return Owner != null ? Owner.GetRotation() : Quaternion.identity; }
		public void SetRotation(Vector3 newRotation) { if (Owner != null) Owner.SetRotation(newRotation); }
		public Vector3 GetScale() { return Owner != null ? Owner.GetScale() : Vector3.one; }
		public void SetScale(Vector3 newScale) { if (Owner != null) Owner.SetScale(newScale); }
		public bool IsSameTeam(IActor Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }
		public bool IsSameTeam(ITeamInfo Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }
		/// <summary>Destroyed (a record is in no list of actors, so it is never hit and has no next actor of its own).</summary>
		public bool bDeleteMe { get; private set; }
		public bool bProjTarget { get { return false; } }
		public IActor NextActor { get; set; }
		public float CustomTimeDilation { get; set; } = 1f;

		// --- the match's statistics by name ---

		public void IncreaseStatName(string statName, int amount)
		{
			if (string.IsNullOrEmpty(statName))
				return;
			int value;
			m_Stats.TryGetValue(statName, out value);
			m_Stats[statName] = value + amount;
		}

		public int GetStatName(string statName)
		{
			int value;
			return !string.IsNullOrEmpty(statName) && m_Stats.TryGetValue(statName, out value) ? value : 0;
		}

		public void ResetStats()
		{
			m_Stats.Clear();
		}

		// --- copies ---

		/// <summary>Copies this record's player data to PRI (e.g. a record kept for a returning player).</summary>
		public virtual void CopyProperties(NxPlayerReplicationInfo PRI)
		{
			if (PRI == null)
				return;
			PRI.PlayerID = PlayerID;
			PRI.PlayerName = PlayerName;
			PRI.Team = Team;
			PRI.Score = Score;
			PRI.Kills = Kills;
			PRI.Deaths = Deaths;
			PRI.NumLives = NumLives;
			PRI.bOutOfLives = bOutOfLives;
			PRI.bBot = bBot;
			PRI.StartTime = StartTime;
		}

		/// <summary>Takes PRI's character data over this record's (the player, team and score stay).</summary>
		public virtual void OverrideWith(NxPlayerReplicationInfo PRI)
		{
			if (PRI == null)
				return;
			PlayerName = PRI.PlayerName;
			NumLives = PRI.NumLives;
			bOutOfLives = PRI.bOutOfLives;
		}

		// --- the lists ---

		/// <summary>Puts PRI in the active list (taking it out of the inactive one).</summary>
		public static void AddActivePRI(NxPlayerReplicationInfo PRI)
		{
			if (PRI == null)
				return;
			Unlink(PRI);
			PRI.NextPRI = s_Active;
			s_Active = PRI;
		}

		/// <summary>Puts PRI in the inactive list (taking it out of the active one).</summary>
		public static void AddInactivePRI(NxPlayerReplicationInfo PRI)
		{
			if (PRI == null)
				return;
			Unlink(PRI);
			PRI.NextPRI = s_Inactive;
			s_Inactive = PRI;
		}

		/// <summary>Takes PRI out of both lists.</summary>
		public static void RemovePRI(NxPlayerReplicationInfo PRI)
		{
			if (PRI != null)
				Unlink(PRI);
		}

		public static NxPlayerReplicationInfo FindActivePRI(long PlayerID)
		{
			return Find(s_Active, PlayerID);
		}

		public static NxPlayerReplicationInfo FindInactivePRI(long PlayerID)
		{
			return Find(s_Inactive, PlayerID);
		}

		/// <summary>The record of that player, active or not.</summary>
		public static NxPlayerReplicationInfo FindPRI(long PlayerID)
		{
			return FindActivePRI(PlayerID) ?? FindInactivePRI(PlayerID);
		}

		/// <summary>Forgets every record (a new level starts).</summary>
		public static void ClearPRIs()
		{
			s_Active = null;
			s_Inactive = null;
		}

		static NxPlayerReplicationInfo Find(NxPlayerReplicationInfo head, long PlayerID)
		{
			for (NxPlayerReplicationInfo PRI = head; !ReferenceEquals(PRI, null); PRI = PRI.NextPRI)
				if (PRI.PlayerID == PlayerID && PRI)
					return PRI;
			return null;
		}

		static void Unlink(NxPlayerReplicationInfo PRI)
		{
			if (!Unlink(ref s_Active, PRI))
				Unlink(ref s_Inactive, PRI);
			PRI.NextPRI = null;
		}

		static bool Unlink(ref NxPlayerReplicationInfo head, NxPlayerReplicationInfo PRI)
		{
			NxPlayerReplicationInfo previous = null;
			for (NxPlayerReplicationInfo it = head; !ReferenceEquals(it, null); previous = it, it = it.NextPRI)
			{
				if (!ReferenceEquals(it, PRI))
					continue;
				if (ReferenceEquals(previous, null))
					head = it.NextPRI;
				else
					previous.NextPRI = it.NextPRI;
				return true;
			}
			return false;
		}

		protected virtual void OnDestroy()
		{
			bDeleteMe = true;
			Unlink(this);
		}
	}
}
