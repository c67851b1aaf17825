/*
 * Shows a text notice popup and an event popup, then moves to the lobby once both are closed. Each
 * popup reports back through static delegates. The load flags decide when the loading indicator
 * stops, and the close flags decide when to leave the scene.
 */
using UnityEngine;

using Telnolor.UnityCommon;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHNoticeScene : HHPreFrontendBase
    {
        public GameObject NoticePopup;

        bool isEventPopupLoadComplete = false;
        bool isTextNoticeLoadComplete = false;
        /// <summary>
        /// Guards ChangeNextScene so the lobby change is requested only once.
        /// </summary>
        bool isChangedScene = false;

        bool isActiveEventPopup = true;
        bool isActiveNoticePopup = true;

        void Start()
        {
            if (NoticePopup != null)
            {
                NGUITools.AddChild(this.gameObject, NoticePopup);

                HHNoticePopup.delegateDestroyNoticeObject = ClosedTextNotice;
                HHNoticePopup.delegateLoadComplete = TextNoticeLoadComplete;
            }

            // The event popup is loaded from Resources and instantiated at scene root, not under
            // this object. A missing localized text key leaves that label unset.
            GameObject EventPopupObject = Resources.Load("FBEventPopup") as GameObject;

            if (EventPopupObject != null)
            {
                Instantiate(EventPopupObject);

                FBEventPopup.ClosePopupDelegate = ClosedEventPopup;
                FBEventPopup.LoadCompleteDelegate = EventPopupLoadComplete;

                HHLocalizedTextArchetype TextArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("NOTICE_TODAY_NO_VIEW");
                if (TextArchetype != null)
                    FBEventPopup.LocalText_DoNotShowToday = TextArchetype.TextValue;

                TextArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("CLOSE");
                if (TextArchetype != null)
                    FBEventPopup.LocalText_Close = TextArchetype.TextValue;
            }            
        }

        void EventPopupLoadComplete()
        {
            isEventPopupLoadComplete = true;
        }

        void TextNoticeLoadComplete()
        {
            isTextNoticeLoadComplete = true;
        }

        void ClosedEventPopup()
        {
            isActiveEventPopup = false;
        }

        void ClosedTextNotice()
        {
            isActiveNoticePopup = false;
        }

        /// <summary>
        /// The indicator stops when both popups have loaded, or when one has loaded and the other
        /// is already closed. The load flags are then reset so Stop runs once per completion.
        /// </summary>
        void Update()
        {
            if ((isTextNoticeLoadComplete && isEventPopupLoadComplete) ||
                (isTextNoticeLoadComplete && !isActiveEventPopup) ||
                (!isActiveNoticePopup && isEventPopupLoadComplete))
            {
                isTextNoticeLoadComplete = false;
                isEventPopupLoadComplete = false;

                Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();
            }

            // Leaves only after both popups have reported closing.
            if(!isActiveEventPopup && !isActiveNoticePopup && !isChangedScene)
            {
                ChangeNextScene();
            }
        }

        protected void ChangeNextScene()
        {
            isChangedScene = true;
            Telnolor.UnityCommon.FBLoadingIndicator.instance.Play();
            HudCtrl.sceneChange(GAMEHUD_SCENE.LOBBY);
        }
    }
}
