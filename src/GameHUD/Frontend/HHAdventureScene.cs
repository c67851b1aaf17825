/*
 * Shows one button per game mode and unlocks a mode only when the archetype data has an open-level
 * constraint for its match type and the player's level meets it. Start runs Init to set each lock,
 * then clears the network player's current stage. Clicking a mode's button plays the loading
 * indicator and stores the mode's target scene in ChangeScene. It then either fades Container out
 * over Delay seconds in a coroutine before asking the HUD controller to change scene, or changes
 * scene at once when there is no Container.
 */
using UnityEngine;
using System.Collections;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.UnityCommon;
using CYRATIA.Unity.Client;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHAdventureScene : HHFrontendBase
    {
        [System.Serializable]
        public class ModeObject
        {
            /// <summary>
            /// The getter reads the lock only from the button's enabled state, so an entry with no
            /// button reports unlocked even after being locked. The setter shows the lock object,
            /// hides the mode image and disables the button, or does the reverse.
            /// </summary>
            public bool isLocked { get { return btn == null ? false : !btn.isEnabled; } set { if (LockObj != null) { LockObj.SetActive(value); } if (ModeImgObj != null) { ModeImgObj.SetActive(!value); } if (btn != null) { btn.isEnabled = !value; } } }
            public MatchType type;
            public GAMEHUD_SCENE targetScene;
            public GameObject ModeImgObj;
            public GameObject LockObj;
            public HHUILabel lblLockDescription;
            public UIButton btn;
        }
        public ModeObject[] ModeObjects;

        private const float Delay = 0.3f;
        public UIWidget Container;
        private GAMEHUD_SCENE ChangeScene = GAMEHUD_SCENE.NONE;

        void Start()
        {
            Init();
            NetworkPlayer.SetCurrentStage(null);
        }

        private void Init()
        {
            HHLocalizedTextArchetype LocalOpenLevelData = ArchetypeDataMgr.GetLocalizedText("GAMEMODE_OPEN_LEVEL");
            for (int i = 0, imax = ModeObjects == null ? 0 : ModeObjects.Length; i < imax; i++)
            {
                ModeObject Temp = ModeObjects[i];
                // Every entry starts locked. Entries with no match type or target scene, or with
                // no constraint record, stay locked.
                Temp.isLocked = true;
                if (Temp.type == MatchType.None || Temp.targetScene == GAMEHUD_SCENE.NONE) { continue; }

                cgt_OpenGameTypeConstraint Constraint = ArchetypeDataMgr.GetOpenGameTypeConstraint((int)Temp.type);
                if (Constraint != null)
                {
                    // For example, a level 5 player with MinUserLevel 10 gets the open-level text
                    // formatted with 10 and stays locked. If that localized text is missing, the
                    // else branch runs and the mode unlocks.
                    if (NetworkPlayer.PlayerLevel < Constraint.MinUserLevel && LocalOpenLevelData != null)
                    {
                        Temp.lblLockDescription.text = string.Format(LocalOpenLevelData.TextValue, Constraint.MinUserLevel);
                    }
                    else
                    {
                        Temp.isLocked = false;
                    }
                }
            }
        }

        public void OnClicked(UIButton btn)
        {
            for (int i = 0, imax = ModeObjects == null ? 0 : ModeObjects.Length; i < imax; i++)
            {
                if (ModeObjects[i].btn == btn)
                {
                    FBLoadingIndicator.instance.Play();
                    ChangeScene = ModeObjects[i].targetScene;
                    if (Container != null) { StartCoroutine(WaitForSceneChange(Delay)); }
                    else { HudCtrl.sceneChange(ChangeScene); }
                    break;
                }
            }
        }

        private IEnumerator WaitForSceneChange(float Duration)
        {
            // This local shadows the Delay constant. With Duration 0.3 and 0.1-second frames,
            // alpha goes about 0.67, 0.33, 0. The exit test comes after the yield, so the last
            // faded frame is drawn before the scene change.
            float Delay = Duration;
            while (true)
            {
                Delay -= Time.deltaTime;
                Container.alpha = Mathf.Clamp01(Delay / Duration);
                yield return null;
                if (Delay <= 0) { break; }
            }
            HudCtrl.sceneChange(ChangeScene);
        }   
    }
}
