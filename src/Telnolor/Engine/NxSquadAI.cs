using System;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.Timer;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// A squad of bots of one team, Unreal style: a leader (SquadLeader, a player's or a bot's
	/// controller, with its LeaderPRI), the bots of the squad (SquadMembers, linked through each
	/// bot's NextSquadMember) and the enemies the squad knows of (Enemies, a fixed number of slots).
	/// It chooses enemies for its bots by threat (AssessThreat) and keeps them near the leader
	/// (FormationSize). The game makes it with ScriptableObject.CreateInstance.
	/// </summary>
	public class NxSquadAI : ScriptableObject
	{
		/// <summary>How many enemies a squad keeps track of.</summary>
		public const int MaxEnemies = 8;

		/// <summary>The controller the squad follows.</summary>
		public NxController SquadLeader { get; set; }
		/// <summary>The replication info of the leader.</summary>
		public NxPlayerReplicationInfo LeaderPRI { get; set; }
		/// <summary>The first bot of the squad (follow NextSquadMember).</summary>
		public NxAIController SquadMembers { get; private set; }
		/// <summary>The enemies the squad knows of (empty slots are null).</summary>
		public NxGamePawn[] Enemies = new NxGamePawn[MaxEnemies];
		/// <summary>How far from the leader a bot may stand and still be in formation.</summary>
		public float FormationSize = 3f;

		NxTeamInfo m_Team;

		public NxWorldInfo WorldInfo
		{
			get { return NxWorldInfo.instance; }
		}

		// --- team ---
		public virtual void SetTeam(NxTeamInfo newTeam)
		{
			m_Team = newTeam;
		}

		public NxTeamInfo GetTeam()
		{
			return m_Team;
		}

		// --- members ---
		/// <summary>C leads the squad (a bot leader is also a member).</summary>
		public virtual void SetLeader(NxController C)
		{
			SquadLeader = C;
			LeaderPRI = C != null ? C.PlayerReplicationInfo : null;
			NxAIController bot = C as NxAIController;
			if (bot != null && bot.Squad != this)
				AddBot(bot);
		}

		/// <summary>C leads the squad or is one of its bots.</summary>
		public bool IsOnSquad(NxController C)
		{
			if (C == null)
				return false;
			if (C == SquadLeader)
				return true;
			for (NxAIController B = SquadMembers; B != null; B = B.NextSquadMember)
			{
				if (B == C)
					return true;
			}
			return false;
		}

		/// <summary>The number of controllers in the squad (the leader counted once).</summary>
		public int GetSize()
		{
			int size = 0;
			bool bLeaderCounted = SquadLeader == null;
			for (NxAIController B = SquadMembers; B != null; B = B.NextSquadMember)
			{
				++size;
				if (B == SquadLeader)
					bLeaderCounted = true;
			}
			return bLeaderCounted ? size : size + 1;
		}

		/// <summary>The bot joins the squad (leaving its old one); the first bot leads a squad without a leader.</summary>
		public virtual void AddBot(NxAIController B)
		{
			if (B == null || B.Squad == this)
				return;
			if (B.Squad != null)
				B.Squad.RemoveBot(B);
			B.Squad = this;
			B.NextSquadMember = SquadMembers;
			SquadMembers = B;
			if (SquadLeader == null)
				SetLeader(B);
		}

		/// <summary>The bot leaves the squad; when it led the squad, another member leads.</summary>
		public virtual void RemoveBot(NxAIController B)
		{
			if (B == null || B.Squad != this)
				return;
			NxAIController previous = null;
			for (NxAIController member = SquadMembers; member != null; previous = member, member = member.NextSquadMember)
			{
				if (member != B)
					continue;
				if (previous == null)
					SquadMembers = member.NextSquadMember;
				else
					previous.NextSquadMember = member.NextSquadMember;
				break;
			}
			B.NextSquadMember = null;
			B.Squad = null;
			if (SquadLeader == B)
			{
				SquadLeader = null;
				LeaderPRI = null;
				PickNewLeader();
			}
		}

		/// <summary>A player leaves the squad; when it led the squad, a bot leads.</summary>
		public virtual void RemovePlayer(NxPlayerController P)
		{
			if (P == null || SquadLeader != P)
				return;
			SquadLeader = null;
			LeaderPRI = null;
			PickNewLeader();
		}

		/// <summary>The first member with a living pawn leads (else the first member).</summary>
		public virtual void PickNewLeader()
		{
			NxAIController best = null;
			for (NxAIController B = SquadMembers; B != null; B = B.NextSquadMember)
			{
				if (B.Pawn != null && B.Pawn.Health > 0 && !B.IsDead())
				{
					best = B;
					break;
				}
				if (best == null)
					best = B;
			}
			if (best == null)
				return;
			SquadLeader = best;
			LeaderPRI = best.PlayerReplicationInfo;
		}

		/// <summary>The match starts: a squad without a leader picks one.</summary>
		public virtual void MatchStarting()
		{
			if (SquadLeader == null)
				PickNewLeader();
		}

		/// <summary>P stands within FormationSize of the leader's pawn (or there is nobody to follow).</summary>
		public virtual bool CloseToLeader(NxGamePawn P)
		{
			if (P == null || SquadLeader == null || SquadLeader.Pawn == null || SquadLeader.Pawn == P)
				return true;
			Vector3 delta = P.Location - SquadLeader.Pawn.Location;
			delta.y = 0f;
			return delta.sqrMagnitude <= FormationSize * FormationSize;
		}

		/// <summary>B should go to C (its leader) now: it is of this squad and out of formation.</summary>
		public virtual bool TellBotToFollow(NxAIController B, NxController C)
		{
			if (B == null || C == null || B == C || C != SquadLeader || B.Squad != this || B.Pawn == null || C.Pawn == null)
				return false;
			return !CloseToLeader(B.Pawn);
		}

		// --- enemies ---
		/// <summary>A pawn the squad may fight: alive, controlled and not of the squad's team.</summary>
		public virtual bool ValidEnemy(NxGamePawn NewEnemy)
		{
			if (NewEnemy == null || NewEnemy.bDeleteMe || NewEnemy.Health <= 0 || NewEnemy.Controller == null)
				return false;
			if (m_Team != null && NewEnemy.GetTeam() == m_Team)
				return false;
			return !IsOnSquad(NewEnemy.Controller);
		}

		/// <summary>
		/// The squad knows of NewEnemy: true when it is known already or got a slot (a free one,
		/// or that of a dead enemy); false when it is no valid enemy or every slot is taken.
		/// </summary>
		public virtual bool AddEnemy(NxGamePawn NewEnemy)
		{
			if (!ValidEnemy(NewEnemy))
				return false;
			int freeSlot = -1;
			for (int i = 0; i < Enemies.Length; ++i)
			{
				NxGamePawn E = Enemies[i];
				if (E == NewEnemy)
					return true;
				if (E == null || E.bDeleteMe || E.Health <= 0 || E.Controller == null)
				{
					Enemies[i] = null;
					if (freeSlot < 0)
						freeSlot = i;
				}
			}
			if (freeSlot < 0)
				return false;
			Enemies[freeSlot] = NewEnemy;
			return true;
		}

		/// <summary>The squad forgets E; its bots that fought E look for another enemy.</summary>
		public virtual void RemoveEnemy(NxGamePawn E)
		{
			if (E == null)
				return;
			for (int i = 0; i < Enemies.Length; ++i)
			{
				if (Enemies[i] == E)
					Enemies[i] = null;
			}
			for (NxAIController B = SquadMembers; B != null; B = B.NextSquadMember)
			{
				if (B.Enemy != E)
					continue;
				B.Enemy = null;
				FindNewEnemyFor(B, false);
			}
		}

		public virtual bool MustKeepEnemy(NxGamePawn E)
		{
			return E != null && MustKeepEnemy(E.Controller, E);
		}

		/// <summary>E must not be given up: it is the enemy the squad's leader fights (C being another).</summary>
		public virtual bool MustKeepEnemy(NxController C, NxGamePawn E)
		{
			return E != null && SquadLeader != null && C != SquadLeader && SquadLeader.Enemy == E && E.Health > 0;
		}

		/// <summary>Players choose their own enemies.</summary>
		public virtual bool FindNewEnemyFor(NxPlayerController PC, bool bSeeEnemy)
		{
			return false;
		}

		/// <summary>
		/// Gives B the known enemy of the greatest threat (its current one unless another is
		/// greater); true when B got a new enemy.
		/// </summary>
		public virtual bool FindNewEnemyFor(NxAIController B, bool bSeeEnemy)
		{
			if (B == null || B.Pawn == null)
				return true;
			NxGamePawn oldEnemy = B.Enemy;
			if (oldEnemy != null && MustKeepEnemy(oldEnemy))
				return false;
			NxGamePawn bestEnemy = ValidEnemy(oldEnemy) ? oldEnemy : null;
			float bestThreat = bestEnemy != null ? AssessThreat(B, bestEnemy, bSeeEnemy) : float.MinValue;
			bool bSeeBest = bestEnemy != null && bSeeEnemy;
			for (int i = 0; i < Enemies.Length; ++i)
			{
				NxGamePawn E = Enemies[i];
				if (E == null || E == bestEnemy)
					continue;
				if (!ValidEnemy(E))
				{
					Enemies[i] = null;
					continue;
				}
				bool bSeeNew = B.CanSee(E);
				float threat = AssessThreat(B, E, bSeeNew);
				if (threat > bestThreat)
				{
					bestEnemy = E;
					bestThreat = threat;
					bSeeBest = bSeeNew;
				}
			}
			B.Enemy = bestEnemy;
			if (bestEnemy != null && bestEnemy != oldEnemy)
			{
				B.EnemyChanged(bSeeBest);
				return true;
			}
			return false;
		}

		/// <summary>B wants NewEnemy: the squad learns of it and B takes the enemy of greatest threat; true when that changed B's enemy.</summary>
		public virtual bool SetEnemy(NxAIController B, NxGamePawn NewEnemy)
		{
			if (B == null || NewEnemy == B.Enemy || !ValidEnemy(NewEnemy) || !AddEnemy(NewEnemy))
				return false;
			bool bNewEnemy = FindNewEnemyFor(B, B.Enemy != null && B.CanSee(B.Enemy));
			if (bNewEnemy && B.Enemy == NewEnemy)
				B.AcquireTime = Time.time;
			return bNewEnemy;
		}

		/// <summary>
		/// How much NewThreat threatens C: more when seen, when near (within the pawn's sight) and
		/// when weak, then ModifyThreat.
		/// </summary>
		public virtual float AssessThreat(NxController C, NxGamePawn NewThreat, bool bThreatVisible)
		{
			if (NewThreat == null)
				return float.MinValue;
			float threat = bThreatVisible ? 1f : 0.5f;
			if (C != null && C.Pawn != null)
			{
				Vector3 delta = NewThreat.Location - C.Pawn.Location;
				delta.y = 0f;
				float sight = C.Pawn.SightRadius > 0f ? C.Pawn.SightRadius : 1f;
				threat += Mathf.Clamp01(1f - delta.magnitude / sight);
				if (NewThreat.CanAttack(C.Pawn))
					threat += 0.5f;
			}
			if (NewThreat.HealthMax > 0)
				threat += 0.5f * (1f - Mathf.Clamp01((float)NewThreat.Health / NewThreat.HealthMax));
			return ModifyThreat(threat, NewThreat, bThreatVisible, C);
		}

		/// <summary>The squad's own change to a threat (the base squad keeps it).</summary>
		public virtual float ModifyThreat(float current, NxGamePawn NewThreat, bool bThreatVisible, NxController C)
		{
			return current;
		}

		// --- timers ---
		public void SetTimer(float inRate, bool inbLoop, Action inTimerFunc)
		{
			NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc);
		}

		public void SetTimer<T>(float inRate, bool inbLoop, Action<T> inTimerFunc, T inParam)
		{
			NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc, inParam);
		}

		public void ClearTimer(Action inTimerFunc)
		{
			if (NxTimer.instance != null)
				NxTimer.instance.ClearTimer(inTimerFunc);
		}

		public void ClearTimer<T>(Action<T> inTimerFunc)
		{
			if (NxTimer.instance != null)
				NxTimer.instance.ClearTimer(inTimerFunc);
		}
	}
}
