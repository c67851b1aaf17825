/*
 * Fills the co-op (MultiDungeon) loading screen with up to three panels: the local player in panel
 * 0 and up to two partners from NetworkPlayer.gameSuqadInfos in panels 1 and 2. Each SetUserInfo
 * call writes one panel and adds that squad's battle power to the TotalBattlePower field. Init
 * then writes the sum to the scene-level power label, so this label must be set only after all
 * panel calls. A panel with no partner is given a null name and a null squad, which hides its own
 * power widgets and adds 0 to the sum.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHCOOPLoadingScene : HHLoadingScene
	{
		public GameObject[] UserInfoRoot;
		public UISprite sprBattlePower;
		public UILabel lblBattlePower;  

        protected override void Start()
        {
            Init();
            base.Start();
        }

		/// <summary>
		/// Running sum over every SetUserInfo call. It is never reset, so Init is expected to run
		/// once per scene instance.
		/// </summary>
		int TotalBattlePower = 0;
		protected void Init()
		{
			if( UserInfoRoot == null || UserInfoRoot.Length == 0 )
				return;

			//공격 측 정보
			SetUserInfo(UserInfoRoot[0].transform, NetworkPlayer.PlayerName, NetworkPlayer.GetMainSquads(MatchType.MultiDungeon));

			// When the partner list is null, panels 1 and 2 keep their authored content and the
			// total covers only the local squad.
			if (NetworkPlayer.gameSuqadInfos != null)
			{
				int length = NetworkPlayer.gameSuqadInfos.Length;
				// With one partner, panel 2 is cleared through a null name, which hides its power
				// widgets.
				if (length == 1)
				{
					SetUserInfo(UserInfoRoot[1].transform, NetworkPlayer.gameSuqadInfos[0].PlayerName, NetworkPlayer.gameSuqadInfos[0].MainSquad);
					SetUserInfo(UserInfoRoot[2].transform, null, null);
				}
				else if (length == 2)
				{
					SetUserInfo(UserInfoRoot[1].transform, NetworkPlayer.gameSuqadInfos[0].PlayerName, NetworkPlayer.gameSuqadInfos[0].MainSquad);
					SetUserInfo(UserInfoRoot[2].transform, NetworkPlayer.gameSuqadInfos[1].PlayerName, NetworkPlayer.gameSuqadInfos[1].MainSquad);
				}
				else
				{
					// Zero partners, or more than two, clears both partner panels.
					SetUserInfo(UserInfoRoot[1].transform, null, null);
					SetUserInfo(UserInfoRoot[2].transform, null, null);
				}
			}

            if (lblBattlePower != null)
            {
				// Shows the combined power of all panels, for example 10000 + 8500 + 0 gives
				// "18,500".
				lblBattlePower.text = TotalBattlePower.ToString("#,##0");
			}

			HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { sprBattlePower, lblBattlePower });
		}
		
		void SetUserInfo(Transform root, string name, SquadMemberInfo[] MainSquad)
		{
			//유저 id 출력
			Transform info = root.FindObjectByNameBFS("labelUserID");
			if (info != null)
			{
				UILabel label = info.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = name;
				}
			}

			//대표팀 할당 및 전투력 표시
			int battlePower = 0;
			// A null squad gives zero iterations, so the panel's power stays 0.
			for (int ii = 0, end = MainSquad != null ? MainSquad.Length : 0; ii < end; ++ii)
			{
				SquadMemberInfo squadMember = MainSquad[ii];
				if (squadMember == null || squadMember.CID <= 0)
				{
					continue;
				}
				
				// SlotIndex is one-based and the names are not, so SlotIndex 3 binds to
				// "Character02".
				info = root.FindObjectByNameBFS(string.Format("Character0{0}", squadMember.SlotIndex - 1));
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
			}

			// A null or empty name marks an empty panel. Its power sprite and label are disabled
			// rather than showing 0.
			if(string.IsNullOrEmpty(name))
			{
				if( sprBattlePower!=null)
					sprBattlePower.enabled = false;
				
				if( lblBattlePower!=null)
					lblBattlePower.enabled = false;
			}
			else
			{
				if (lblBattlePower != null)
				{
					lblBattlePower.text = battlePower.ToString("#,##0");
				}
				
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { sprBattlePower, lblBattlePower });
			}
		
			// This is added even for hidden panels. Init pairs every null name with a null squad,
			// so those panels add 0.
			TotalBattlePower += battlePower;
		}
	}
}
