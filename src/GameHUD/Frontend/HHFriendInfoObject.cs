/*
 * Fills one friend row from an ExpeditionUser. The first entry of ExpeditionChars supplies the
 * level, the localized character name, the portrait sprite and a row of grade symbols, and the
 * user's index becomes FriendID. Init returns at once when that list is null or empty, which
 * leaves the labels untouched and FriendID at 0. SetCharGrade adds one copy of
 * HudCtrl.GradeSymbolPrefab per grade point under GradeRoot, centred on it, and tightens the
 * spacing when the row would be wider than GradeRoot's BoxCollider.
 */
using UnityEngine;


using Telnolor.Helper;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHFriendInfoObject : HHFrontendBase
    {
        public UISprite Portrait;
        public GameObject GradeRoot;
        public HHUILabel UserName;
        public HHUILabel CharName;
        public HHUILabel CharLevel;
        public HHUILabel LastTime;

        public UIButton SendButton;

        /// <summary>
        /// Stays 0 until an Init call gets past the empty-list check.
        /// </summary>
        private long _nFriendID = 0;
        public long FriendID
        {
            get
            {
                return _nFriendID;
            }
        }
        
        //
        // Methods
        //

        public void Init(ExpeditionUser friendInfo)
        {
            if (friendInfo.ExpeditionChars == null || friendInfo.ExpeditionChars.Count == 0)
                return;

            ExpeditionChar MainCharacterInfo = friendInfo.ExpeditionChars[0];
            // The stored friend ID is the user's.
            _nFriendID = friendInfo.UserInfoIdx;
            UserName.text = friendInfo.NickName;
            CharLevel.text = string.Format("Lv.{0}", MainCharacterInfo.Level);
            CharName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(MainCharacterInfo.CID);
            HHCharacterInfoArchetype CharacterInfo = ArchetypeDataMgr.GetCharacterInfoArchetype(MainCharacterInfo.CID);

            if (CharacterInfo != null)
            {
                // The sprite name is "CID" plus the ID padded to three digits, so CID 7 gives
                // "CID007"; a CID with no archetype falls back to the "Empty" sprite.
                this.Portrait.spriteName = string.Format("CID{0:000}", CharacterInfo.CID);
            }
            else
            {
                this.Portrait.spriteName = "Empty";
            }
            
            if (CharacterInfo != null)
            {
                SetCharGrade(CharacterInfo.Grade);
            }
        }

        private void SetCharGrade(int grade)
        {
            if (grade == 0)
                return;
            
            // The step between symbols is the prefab widget's width plus a 2-unit gap.
            float oneBlockWidth = HudCtrl.GradeSymbolPrefab.GetComponent<UIWidget>().width + 2;

            // Starts at half the row's span so the row is centred: with width 30 (step 32) and
            // grade 3, start is 32*2*0.5 = 32, and the symbols land at x = -32, 0, 32. Clamping
            // grade-1 to 0..7 caps the start at 3.5 steps.
            float startlocation = (oneBlockWidth * Mathf.Clamp(grade - 1, 0, 7) * 0.5f);
            float colliderWidth = GradeRoot.transform.GetComponent<BoxCollider>().size.x;
            // If the half-span is wider than the collider allows, the start is capped and the step
            // becomes colliderWidth/grade. With collider 100, step 32 and grade 5, start 64
            // becomes 34 and the step becomes 20, giving x = -34, -14, 6, 26, 46.
            if (startlocation > (colliderWidth - oneBlockWidth) * 0.5f)
            {
                startlocation = (colliderWidth - oneBlockWidth) * 0.5f;
                oneBlockWidth = colliderWidth / grade;
            }
            for (int i = 0; i < grade; ++i)
            {
                GameObject AddGradeObj = NGUITools.AddChild(GradeRoot, HudCtrl.GradeSymbolPrefab);
                // Names run Grade_1 upward from the leftmost symbol, since each step moves the
                // next symbol right.
                AddGradeObj.name = string.Format("Grade_{0}", i + 1);
                
                AddGradeObj.transform.localPosition = Vector3.left * startlocation;
                startlocation -= oneBlockWidth;
            }
        }
    }
}
