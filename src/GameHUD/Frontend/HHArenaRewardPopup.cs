/*
 * Fills a popup that lists arena rewards for the five leagues, with one label per rank bracket.
 * Start registers the popup in the frontend controller's open-popup list, loads the localized gold
 * and crystal words once, and then calls SetRewardInfo for each league root. SetRewardInfo needs
 * both words, so it only works after Start has fetched them. OnDestroy reports the popup as
 * closed.
 */
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHArenaRewardPopup : HHFrontendBase
    {
        public Transform trBronzeRoot;
        public Transform trSilverRoot;
        public Transform trGoldRoot;
        public Transform trDiamondRoot;
        public Transform trMasterRoot;

        private HHLocalizedTextArchetype LocalTextGoldReward;
        private HHLocalizedTextArchetype LocalTextCrystalReward;

        /// <summary>
        /// This only hides the popup. The open-popup list is told it closed in OnDestroy, not here.
        /// </summary>
        public void OnClicked_Close()
        {
            this.gameObject.SetActive(false);
        }

        void Start()
        {            
            if ((HudCtrl as HHFrontendController) != null)
                (HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, false);

            LocalTextGoldReward = ArchetypeDataMgr.GetLocalizedText("GOLD");
            LocalTextCrystalReward = ArchetypeDataMgr.GetLocalizedText("CRYSTAL");

            SetRewardInfo(trBronzeRoot, ArenaLeague.BRONZE);
            SetRewardInfo(trSilverRoot, ArenaLeague.SILVER);
            SetRewardInfo(trGoldRoot, ArenaLeague.GOLD);
            SetRewardInfo(trDiamondRoot, ArenaLeague.DIAMOND);
            SetRewardInfo(trMasterRoot, ArenaLeague.MASTER);
        }

        void OnDestroy()
        {
            if ((HudCtrl as HHFrontendController) != null)
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
        }

        void SetRewardInfo(Transform root, ArenaLeague type)
        {
            // If either localized word is missing, every league keeps the label text placed in the
            // scene.
            if ((LocalTextGoldReward == null) || (LocalTextCrystalReward == null))
                return;

            List<cgt_ArenaRewardInfo> list_arenarewardinfo = ArchetypeDataMgr.GetArenaRewardInfo(type);
            for (int i = 0; i < root.childCount; i++)
            {
                // Each child label is keyed by its object name read as a rank: a child named "11"
                // receives the entry whose Rank_Min is 11. A name that yields 0 or less makes the
                // inner loop run zero times, so that child keeps its scene text.
                int n = root.GetChild(i).name.ToIntegerEx();

                for (int j = 0; j < (n > 0 ? list_arenarewardinfo.Count : 0); j++)
                {
                    UILabel label = root.GetChild(i).GetComponent<UILabel>();
                    if ((list_arenarewardinfo[j].Rank_Min == n) && (label != null))
                    {
                        // Gold is used when it is non-zero; otherwise the crystal amount is shown,
                        // with the word placed before the number instead of after it. For example,
                        // 15000 gold gives "15,000" followed by the gold word under a
                        // comma-grouping culture.
                        if (list_arenarewardinfo[j].Reward_Gold_Count != 0)
                            label.text = string.Format("{1:#,##0} {0}", LocalTextGoldReward.TextValue, list_arenarewardinfo[j].Reward_Gold_Count);
                        else
                            label.text = string.Format("{0} {1:#,##0}", LocalTextCrystalReward.TextValue, list_arenarewardinfo[j].Reward_Crystal_Count);

                        // The loop stops at the first matching entry, so a later entry with the
                        // same Rank_Min is ignored.
                        break;
                    }
                }
            }
        }
    }
}
