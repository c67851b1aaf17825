using System.Collections.Generic;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// A team of the match: its index, name, colour and score, the controllers on it and the
	/// number of its members that are in play. Teams with an index below 10 are the players'
	/// side, 10 and above the other side (see NxGameInfo.OnSameTeam).
	/// </summary>
	public class NxTeamInfo : ScriptableObject, ITeamInfo
	{
		/// <summary>The sides and special teams of a match, as team indices.</summary>
		public enum ETeamGroup : byte
		{
			ETeamGroup_Player = 0,
			ETeamGroup_Enemy = 10,
			ETeamGroup_Boss = 11,
		}

		public byte TeamIndex;
		public string TeamName = string.Empty;
		/// <summary>Color.clear until the game gives the team its colour.</summary>
		public Color TeamColor = Color.clear;
		public float Score;
		/// <summary>How many of its members are in play.</summary>
		public int Size;

		readonly List<NxController> m_Members = new List<NxController>();

		/// <summary>The controllers on the team.</summary>
		public IList<NxController> Members { get { return m_Members; } }

		public virtual byte GetTeamNum()
		{
			return TeamIndex;
		}

		public NxTeamInfo GetTeam()
		{
			return this;
		}

		public virtual void Initialize(int NewTeamIndex)
		{
			TeamIndex = (byte)NewTeamIndex;
			if (string.IsNullOrEmpty(TeamName))
				TeamName = "Team" + TeamIndex;
		}

		/// <summary>A member came into play.</summary>
		public void AddTeamMember()
		{
			++Size;
		}

		/// <summary>A member left play (died or was removed).</summary>
		public void RemovedTeamMember()
		{
			if (Size > 0)
				--Size;
		}

		public int GetTeamSize()
		{
			return Size;
		}

		public bool IsMember(NxController C)
		{
			return C != null && m_Members.Contains(C);
		}

		public virtual void AddBot(NxAIController B)
		{
			AddMember(B);
		}

		public virtual void RemoveBot(NxAIController B)
		{
			m_Members.Remove(B);
		}

		public virtual void AddPlayer(NxPlayerController P)
		{
			AddMember(P);
		}

		public virtual void RemovePlayer(NxPlayerController P)
		{
			m_Members.Remove(P);
		}

		void AddMember(NxController C)
		{
			if (C != null && !m_Members.Contains(C))
				m_Members.Add(C);
		}

		/// <summary>Back to the start of a match: no score, no members in play.</summary>
		public virtual void Reset()
		{
			Score = 0f;
			Size = 0;
		}
	}
}
