/*
 * Fills the two player panels of the arena loading screen: panel 0 gets the local player's name
 * and arena main squad, and panel 1 gets the first entry of NetworkPlayer.gameSuqadInfos.
 * SetUserInfo finds each widget by name with a breadth-first search, writes the name, blanks the
 * rank and score labels, binds each valid squad member to its "Pawn" slot and totals the squad's
 * battle power. It then shows the total and re-lays out the power sprite and label.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHArenaLoadingScene : HHLoadingScene
	{
		public Transform[] UserInfoRoot;  
		
        protected override void Start()
        {
            // Init runs before base.Start, so the panels are filled before the base class's Start
            // logic runs.
            Init();
            base.Start();
        }

		protected void Init()
		{
			try
			{
				// Exactly two roots are expected, local player first and opponent second; any
				// other count leaves both panels as authored.
				if (UserInfoRoot == null || UserInfoRoot.Length != 2 )
					return;

				SetUserInfo(UserInfoRoot[0], NetworkPlayer.PlayerName, NetworkPlayer.GetMainSquads(MatchType.ArenaMatch));

				HHNetworkPlayer.GameSquadInfos squadInfo = NetworkPlayer.gameSuqadInfos[0];
				if (squadInfo != null)
				{
					SetUserInfo(UserInfoRoot[1], squadInfo.PlayerName, squadInfo.MainSquad);
				}
			}
			catch(System.Exception e)
			{
				throw e;
			}
		}

		void SetUserInfo(Transform root, string name, SquadMemberInfo[] MainSquad)
		{
			//유저 이름 출력
			Transform info = root.FindObjectByNameBFS("UserName");
			if (info != null)
			{
				UILabel label = info.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = name;
				}
			}

			//아레나 티어 (hide)
			info = root.FindObjectByNameBFS("lblRank");
			if (info != null)
			{
				UILabel label = info.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = string.Empty;
				}
			}

			//아레나 점수? (hide)
			info = root.FindObjectByNameBFS("lblArenaScore");
			if (info != null)
			{
				UILabel label = info.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = string.Empty;
				}
			}

			//대표팀 할당 및 전투력 표시
			int battlePower = 0;
			// Null entries and entries with CID <= 0 are skipped and add nothing to the total.
			// Slot names are zero-based while SlotIndex is not: SlotIndex 1 binds to "Pawn0".
			for (int ii = 0, end = MainSquad.Length; ii < end; ++ii)
			{
                SquadMemberInfo squadMember = MainSquad[ii];
				if (squadMember == null || squadMember.CID <= 0)
				{
					continue;
				}

				info = root.FindObjectByNameBFS(string.Format("Pawn{0}", squadMember.SlotIndex - 1));
				if (info != null)
				{
					HHGameHUDHelper.SetCharcterInfoBySquad(squadMember, info.gameObject);
				}

				battlePower += HHGameHUDHelper.CalculateBattlePower(squadMember);
			}

			UISprite sprBattlePower = null;
			info = root.FindObjectByNameBFS("sprBattlePower");
			if (info != null)
			{
				sprBattlePower = info.GetComponent<UISprite>();
			}

			UILabel lblBattlePower = null;
			info = root.FindObjectByNameBFS("lblBattlePower");
			if (info != null)
			{
				lblBattlePower = info.GetComponent<UILabel>();
				if (lblBattlePower != null)
				{
					// The "#,##0" format adds group separators: 12345 shows as "12,345", and 0
					// shows as "0".
					lblBattlePower.text = battlePower.ToString("#,##0");
				}				
			}

			// Either widget may be null here if its object or component was not found.
			HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { sprBattlePower, lblBattlePower });
		}
	}
}
