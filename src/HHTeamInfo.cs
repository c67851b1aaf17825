/*
 * Tracks a team's pawns in a linked list and passes squad work to one squad object created on
 * demand. AddMember and RemoveMember keep the pawn list, with no duplicates. Leader, membership,
 * bot, player and size calls all go to Squads, and they do nothing (or return false or 0) until
 * CreateSquad has run.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.Engine.Controller;

namespace Telnolor.HiddenHeart
{
	public class HHTeamInfo : NxTeamInfo
	{
		public HHSquadAI Squads;

		private NxLinkedList<HHGamePawn> _TeamMembers;
		public NxLinkedList<HHGamePawn> TeamMembers
		{
			get { return _TeamMembers; }
		}

		public HHTeamInfo()
			: base()
		{
		}
		
		/// <summary>
		/// Null is ignored. The first pawn becomes the list head. Otherwise the list is walked
		/// comparing by reference, and a pawn already present returns early, so adding the same
		/// pawn twice keeps one entry.
		/// </summary>
		public void AddMember( HHGamePawn inTeamMember )
		{
			if ( inTeamMember == null )
				return;

			if ( _TeamMembers == null )
			{
				_TeamMembers = new NxLinkedList< HHGamePawn >()
				{
					Node = inTeamMember,
				};
				return;
			}

			NxLinkedList< HHGamePawn > traverser = _TeamMembers;
			while ( traverser != null )
			{
				if ( traverser.Node == inTeamMember )
					return;

				traverser = traverser.Next;
			}
			// Add returns the list, which is stored back as the head.
			_TeamMembers = _TeamMembers.Add<HHGamePawn>( inTeamMember );
		}

		public void RemoveMember( HHGamePawn inTeamMember )
		{
			if ( inTeamMember == null || _TeamMembers == null )
				return;

			// The list returned by Remove replaces the head.
			_TeamMembers = _TeamMembers.Remove<HHGamePawn>( inTeamMember );
		}

		public void SetTeamName( string newTeamname )
		{
			TeamName = newTeamname;
		}

		public void SetTeamColor(Color newTeamColor)
		{
			TeamColor = newTeamColor;
		}
		public Color GetTeamColor()
		{
			return TeamColor;
		}


		public void CreateSquad()
		{
			CreateSquad(typeof(HHSquadAI));
		}
		/// <summary>
		/// Only the first call creates a squad; later calls return even with a different type.
		/// squadClassType must derive from HHSquadAI, since the as-cast gives null for other types
		/// and the next line dereferences the result.
		/// </summary>
		public void CreateSquad(System.Type squadClassType)
		{
			if (Squads != null)
				return;

			Squads = ScriptableObject.CreateInstance(squadClassType) as HHSquadAI;
			Squads.SetTeam(this);
		}

		public void SetLeader(NxController C)
		{
			if (Squads != null && C != null)
			{
				Squads.SetLeader(C);
			}
		}
		public bool IsOnSquad(NxController C)
		{
			if (Squads != null && C != null)
			{
				return Squads.IsOnSquad(C);
			}

			return false;
		}

		public override void AddBot(NxAIController B)
		{
			if (Squads != null && B != null)
			{
				Squads.AddBot(B);
			}
		}

		public override void RemoveBot(NxAIController B)
		{
			if (Squads != null && B != null)
			{
				Squads.RemoveBot(B);
			}
		}

		public override void RemovePlayer(NxPlayerController P)
		{
			if (Squads != null && P != null)
			{
				Squads.RemovePlayer(P);
			}
		}

		public int GetSize()
		{
			if (Squads != null)
			{
				return Squads.GetSize();
			}

			return 0;
		}
	}
}
