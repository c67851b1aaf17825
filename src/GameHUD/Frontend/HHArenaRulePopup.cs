/*
 * Builds an arena rule sheet at start-up by stacking localized title and description labels from
 * top to bottom under RuleRoot. The configured keys drive the layout. lblDefault is both the first
 * title and the template every other label is cloned from, so its position and settings shape all
 * of them. OnEnable hides the popup when there is nothing to show. Start registers it with the
 * frontend controller and lays out the labels, and OnClicked_Close hides it and reports it closed.
 */
using System;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using UnityEngine;
using UnityEngine.UI;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHArenaRulePopup : HHFrontendBase
    {
        /// <summary>
        /// One section of the sheet: a title key followed by any number of description keys, each
        /// resolved through SetLocalizedText.
        /// </summary>
        [Serializable]
        public class ArenaRuleLocalizedKey
        {
            public string Title;
            public string[] Descriptions;
        }

        //순서대로 표시됨
        public ArenaRuleLocalizedKey[] ArenaRuleLocalizedKeys;

        //세팅기준
        public HHUILabel lblDefault;
        public GameObject RuleRoot;
        /// <summary>
        /// Applied to titles and descriptions respectively before MakePixelPerfect; each label's
        /// resulting height then sets the spacing below it.
        /// </summary>
        public int FontSizeTitle = 33;
        public int FontSizeDescription = 30;

        public void OnClicked_Close()
        {
            this.gameObject.SetActive(false);
            if ((HudCtrl as HHFrontendController) != null)
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
        }

        void OnEnable()
        {
            // Hides the popup when there are no keys, or when the first section has an empty title
            // or no descriptions. Later sections are not checked here.
            if (ArenaRuleLocalizedKeys == null || ArenaRuleLocalizedKeys.Length == 0)
                this.gameObject.SetActive(false);
            else if (string.IsNullOrEmpty(ArenaRuleLocalizedKeys[0].Title) || ArenaRuleLocalizedKeys[0].Descriptions.Length == 0)
                this.gameObject.SetActive(false);
        }

        // Use this for initialization
        void Start()
        {            
            if ((HudCtrl as HHFrontendController) != null)
                (HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, false);

            Vector3 vPos = lblDefault.transform.localPosition;
            for (int i = 0, n = ArenaRuleLocalizedKeys == null ? 0 : ArenaRuleLocalizedKeys.Length; i < n; ++i)
            {
                HHUILabel targetLabel = null;

                // The first title reuses lblDefault itself, so it is never cloned; every other
                // label is a new child of RuleRoot.
                if (i == 0)
                    targetLabel = lblDefault;
                else                
                    targetLabel = NGUITools.AddChild(RuleRoot, lblDefault.gameObject).GetComponent<HHUILabel>();

                targetLabel.SetLocalizedText(ArenaRuleLocalizedKeys[i].Title);
                targetLabel.fontSize = FontSizeTitle;
                targetLabel.MakePixelPerfect();

                targetLabel.transform.localPosition = vPos;
                // Each label moves the cursor down by its height plus 3. For example, starting at
                // y = 0, a 40-high title puts the first description at y = -43.
                vPos.y -= targetLabel.height + 3;

                for (int j = 0, k = ArenaRuleLocalizedKeys[i].Descriptions == null ? 0 : ArenaRuleLocalizedKeys[i].Descriptions.Length; j < k; ++j)
                {
                    HHUILabel targetDescription = NGUITools.AddChild(RuleRoot, lblDefault.gameObject).GetComponent<HHUILabel>();

                    targetDescription.SetLocalizedText(ArenaRuleLocalizedKeys[i].Descriptions[j]);
                    targetDescription.fontSize = FontSizeDescription;
                    targetDescription.MakePixelPerfect();

                    targetDescription.transform.localPosition = vPos;
                    vPos.y -= targetDescription.height + 3;
                }

                // An extra 7 units separate sections. So a 60-high description at y = -43 leaves
                // the next title at -43 - 63 - 7 = -113.
                vPos.y -= 7f;
            }
        }
    }
}
