/*
 * Drives a guild screen with two top-level tabs, Join and My Guild, by finding child objects by
 * name under this component's transform in Start and attaching click, change and toggle handlers
 * to the widgets it finds. The Join tab switches between a guild list with search and detail
 * labels and a Make form. The Make form trims and caches its name, tag and description inputs, and
 * any accepted name or tag edit clears that field's checked state. One emblem popup serves both
 * the Make form and the My Guild emblem-change button, and guildInfoChangeType records which of
 * them opened it. The My Guild master menu sets that field before opening a text-change popup, and
 * every popup close returns it to None.
 */
namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    using Telnolor.Core;
    using Telnolor.HiddenHeart.CustomUI;
    using UnityEngine;

    public class HHGuildScene : HHFrontendBase
    {
        /// <summary>
        /// Cached, already-trimmed form values. The change handlers compare new label text against
        /// these to skip repeated events, and the check handlers read their lengths.
        /// </summary>
        string make_GuildName = string.Empty;
        string make_GuildTag = string.Empty;
        string make_GuildDescriptoon = string.Empty;

        // UI - Join Tab
        GameObject goJoinTab;
        GameObject goJoinDetail;
        GameObject goMakeDetail;

        /// <summary>
        /// Filled with the group number of the Join tab toggles during InitJoinToggle, and stays -1
        /// if no "Tab" object or toggles are found.
        /// </summary>
        int JoinToggleGroup = -1;
        UIInput searchInput;

        // Join
        UILabel join_lblGuildName;
        UILabel join_lblMasterName;
        UILabel join_lblGuildLevel;
        UILabel join_lblMemberCount;
        UILabel join_lblDescription;

        // Make
        UISprite make_sprEmblemBorder;
        UISprite make_sprEmblemIcon;
        UIInput make_inputName;
        UIInput make_inputTag;
        UIInput make_inputDescription;
        UISprite make_sprNameCheck;
        UISprite make_sprTagCheck;
        /// <summary>
        /// Holds the group of the last toggle found under the Make root, so the code expects all of
        /// them to share one group.
        /// </summary>
        int makeToggleGroupIndex = 0;
        bool make_isPublicGuild = false;

        // Emblem Popup
        int make_emblemBorderIdx = 0;
        int make_emblemIconIdx = 0;
        /// <summary>
        /// Each flag becomes true only through its check button and returns to false on every
        /// accepted edit of the matching input.
        /// </summary>
        bool make_isCheckedName = false;
        bool make_isCheckedTag = false;

        // UI - Show Popup Expand
        GameObject goEmblemPopup;

        UISprite sprEmeblemPopup_Border;
        UISprite sprEmeblemPopup_Icon;

        // UI - My Guild Tab
        GameObject goMyGuildTab;
        GameObject goInfoDetail;
        int GuildToggleGroup = -1;

        // Guild Info
        GameObject info_goChangePopup;
        UIInput info_inputChange;
        HHUILabel info_lblChangePopup;

        /// <summary>
        /// State shared by the emblem popup and the My Guild change menu. None means the emblem
        /// popup was opened from the Make form, and any other value means a My Guild edit is in
        /// progress.
        /// </summary>
        GuildInfoChangeType guildInfoChangeType = GuildInfoChangeType.None;

        void Start()
        {
            // Both tabs are wired before the scene chooses which one is visible, because the setup
            // reads child components while the objects are still in their prefab state.
            InitJoinTab();
            InitMyGuildTab();

            // init hide popups
            Transform trEmblomPopup = NxActorBase.FindObjectByNameBFS(transform, "EmblemPopup");
            if (trEmblomPopup != null)
                InitEmblemPopup(trEmblomPopup);

            // The scene opens on the Join tab with My Guild hidden. Both fields are assigned only
            // if InitJoinTab and InitMyGuildTab found their roots.
            goJoinTab.SetActive(true);
            goMyGuildTab.SetActive(false);
        }

        /// <summary>
        /// Guild Scene - Tab: Join 초기화
        /// </summary>
        void InitJoinTab()
        {
            Transform trJoin = NxActorBase.FindObjectByNameBFS(transform, "JoinTab");
            if (trJoin == null)
                return;

            goJoinTab = trJoin.gameObject;

            // The toggles are wired before the Join and Make panels are looked up.
            // OnChangedToggle_Join reads goJoinDetail and goMakeDetail only when a toggle later
            // changes.
            InitJoinToggle(trJoin);

            // Tab Join
            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trJoin, "Join");
            if (trCtrl != null)
                InitJoin(trCtrl);

            // Tab Make
            trCtrl = NxActorBase.FindObjectByNameBFS(trJoin, "Make");
            if (trCtrl != null)
                InitMake(trCtrl);
        }

        void InitJoin(Transform trRoot)
        {
            goJoinDetail = trRoot.gameObject;

            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Search");
            if (trCtrl != null)
            {
                // Buttons under Search are split by name: any button whose name contains "Search"
                // runs the search, and every other button there clears the search field.
                searchInput = trCtrl.GetComponentInChildren<UIInput>();

                UIButton[] arrUIButton = trCtrl.GetComponentsInChildren<UIButton>();
                for (int i = 0, count = arrUIButton.Length; i < count; i++)
                {
                    if (arrUIButton[i].name.Contains("Search"))
                        arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_Search));
                    else
                        arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_Refresh));
                }
            }

            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "ListRoot");
            if (trCtrl != null)
            {
                UIButton[] arrUIButton = trCtrl.GetComponentsInChildren<UIButton>();
                for (int i = 0, count = arrUIButton.Length; i < count; i++)
                    arrUIButton[i].onClick.AddDelegate(this, "OnClicked_JoinGuildList", arrUIButton[i], typeof(string), "name");
            }

            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Info");
            if (trCtrl != null)
            {
                // button - join
                UIButton uiButton = trCtrl.GetComponentInChildren<UIButton>();
                if (uiButton != null)
                    uiButton.onClick.Add(new EventDelegate(OnClicked_Join));

                // labels
                UILabel[] arrUILabel = trCtrl.GetComponentsInChildren<UILabel>();
                for (int i = 0, count = arrUILabel.Length; i < count; i++)
                {
                    // Only labels whose names contain "lbl" are bound. The name tests run in a
                    // fixed order and the first match wins. For example "lblGuildLevel" does not
                    // contain "GuildName" or "MasterName", so it lands on the Level branch. If two
                    // labels match the same key, the later one in the array replaces the earlier.
                    if (arrUILabel[i].name.Contains("lbl") == false)
                        continue;

                    if (arrUILabel[i].name.Contains("GuildName"))
                        join_lblGuildName = arrUILabel[i];
                    else if (arrUILabel[i].name.Contains("MasterName"))
                        join_lblMasterName = arrUILabel[i];
                    else if (arrUILabel[i].name.Contains("Level"))
                        join_lblGuildLevel = arrUILabel[i];
                    else if (arrUILabel[i].name.Contains("Count"))
                        join_lblMemberCount = arrUILabel[i];
                    else if (arrUILabel[i].name.Contains("Description"))
                        join_lblDescription = arrUILabel[i];
                }
            }

            // The list panel starts visible, and InitMake later hides the Make panel, so the two
            // begin in opposite states.
            goJoinDetail.SetActive(true);
        }
        public void OnClicked_Search()
        {
            if (searchInput == null || searchInput.label == null ||
                string.IsNullOrEmpty(searchInput.label.text))
                return;
        }
        public void OnClicked_Refresh()
        {
            // Clears the visible search text only. No list data is touched here.
            if (searchInput != null && searchInput.label != null)
                searchInput.label.text = string.Empty;
        }

        public void OnClicked_JoinGuildList(string name)
        {
            // Selecting a list entry blanks all five detail labels. Each one is guarded because
            // any of them may not have been found in InitJoin.
            if (join_lblGuildName != null)
                join_lblGuildName.text = string.Empty;
            if (join_lblMasterName != null)
                join_lblMasterName.text = string.Empty;

            if (join_lblGuildLevel != null)
                join_lblGuildLevel.text = string.Empty;

            if (join_lblMemberCount != null)
                join_lblMemberCount.text = string.Empty;

            if (join_lblDescription != null)
                join_lblDescription.text = string.Empty;
        }
        public void OnClicked_Join()
        {
        }

        void InitMake(Transform trRoot)
        {
            goMakeDetail = trRoot.gameObject;

            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Border");
            if (trCtrl != null)
                make_sprEmblemBorder = trCtrl.GetComponent<UISprite>();

            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Icon");
            if (trCtrl != null)
                make_sprEmblemIcon = trCtrl.GetComponent<UISprite>();
 
            UIButton uiBtn = null;
            UIInput[] arrUIInput = trRoot.GetComponentsInChildren<UIInput>();
            // Inputs are sorted by name, tested in the order "Name", "Tag", "Description". An
            // input whose name contains both "Name" and "Tag" is treated as the name input. Each
            // branch listens to both change and submit, so typing and pressing enter go through
            // the same trimming.
            for (int i = 0, count = arrUIInput.Length; i < count; i++)
            {
                if (arrUIInput[i].name.Contains("Name"))
                {
                    make_inputName = arrUIInput[i];
                    make_inputName.onChange.Add(new EventDelegate(OnChanged_GuildName));
                    make_inputName.onSubmit.Add(new EventDelegate(OnChanged_GuildName));

                    // The check button is looked for under the input itself, and its "Icon" child
                    // becomes the sprite whose colour shows checked or unchecked.
                    uiBtn = arrUIInput[i].GetComponentInChildren<UIButton>();
                    if (uiBtn != null)
                    {
                        uiBtn.onClick.Add(new EventDelegate(OnClicked_GuildNameCheck));

                        trCtrl = NxActorBase.FindObjectByNameBFS(uiBtn.transform, "Icon");
                        if (trCtrl != null)
                            make_sprNameCheck = trCtrl.GetComponent<UISprite>();
                    }
                }
                else if (arrUIInput[i].name.Contains("Tag"))
                {
                    make_inputTag = arrUIInput[i];
                    make_inputTag.onChange.Add(new EventDelegate(OnChanged_GuildTag));
                    make_inputTag.onSubmit.Add(new EventDelegate(OnChanged_GuildTag));

                    uiBtn = arrUIInput[i].GetComponentInChildren<UIButton>();
                    if (uiBtn != null)
                    {
                        uiBtn.onClick.Add(new EventDelegate(OnClicked_GuildTagCheck));

                        trCtrl = NxActorBase.FindObjectByNameBFS(uiBtn.transform, "Icon");
                        if (trCtrl != null)
                            make_sprTagCheck = trCtrl.GetComponent<UISprite>();
                    }
                }
                else if (arrUIInput[i].name.Contains("Description"))
                {
                    make_inputDescription = arrUIInput[i];
                    make_inputDescription.onChange.Add(new EventDelegate(OnChanged_GuildDescription));
                    make_inputDescription.onSubmit.Add(new EventDelegate(OnChanged_GuildDescription));
                }

                // Reset so the next input starts without the previous input's button.
                uiBtn = null;
            }

            // GetComponentInChildren returns the first UIButton found under the Make root, which
            // may be the root's own. The emblem button therefore has to come first in that search,
            // or another button also opens the emblem popup.
            uiBtn = trRoot.GetComponentInChildren<UIButton>();
            if (uiBtn != null)
                uiBtn.onClick.Add(new EventDelegate(OnClicked_GuildEmblem));

            UIToggle[] arrUIToggle = trRoot.GetComponentsInChildren<UIToggle>();
            for (int i = 0; i < arrUIToggle.Length; i++)
            {
                makeToggleGroupIndex = arrUIToggle[i].group;
                arrUIToggle[i].onChange.Add(new EventDelegate(OnChanged_MakeToggle));
            }

            // Hidden only after all lookups, because Unity's GetComponentsInChildren skips
            // inactive objects by default.
            goMakeDetail.SetActive(false);
        }

        public void OnChanged_GuildName()
        {
            if (make_inputName == null || make_inputName.label == null)
                return;

            // An unchanged value stops here, including the text this handler wrote back itself, so
            // the check state is not reset for nothing.
            if (make_inputName.label.text.Equals(make_GuildName))
                return;

            // An emptied field returns here, so make_GuildName keeps its last non-empty value.
            if (string.IsNullOrEmpty(make_inputName.label.text))
                return;

            make_GuildName = make_inputName.label.text;
            // Spaces are stripped and the text is cut to its first 8 characters. For example
            // "abcdefghij" becomes "abcdefgh". The length limit is taken from the text after the
            // spaces are removed.
            make_GuildName = make_GuildName.Replace(" ", string.Empty);
            make_GuildName = make_GuildName.Substring(0, Mathf.Min(8, make_GuildName.Length));

            make_inputName.label.text = make_GuildName;

            // Any accepted edit puts the icon back to this fixed unchecked colour and clears the
            // flag, so the name must be checked again. OnClicked_GuildNameCheck sets the icon back
            // to white.
            make_sprNameCheck.color = new Color(0.19607843f, 0.19607843f, 0.19607843f, 1.0f);
            make_isCheckedName = false;
        }
        public void OnChanged_GuildTag()
        {
            if (make_inputTag == null || make_inputTag.label == null)
                return;

            if (make_inputTag.label.text.Equals(make_GuildTag))
                return;

            if (string.IsNullOrEmpty(make_inputTag.label.text))
                return;

            make_GuildTag = make_inputTag.label.text;
            // Same trimming as the name with a limit of 3. For example "A B CD" becomes "ABCD" and
            // then "ABC".
            make_GuildTag = make_GuildTag.Replace(" ", string.Empty);
            make_GuildTag = make_GuildTag.Substring(0, Mathf.Min(3, make_GuildTag.Length));

            make_inputTag.label.text = make_GuildTag;

            make_sprTagCheck.color = new Color(0.19607843f, 0.19607843f, 0.19607843f, 1.0f);
            make_isCheckedTag = false;
        }
        public void OnChanged_GuildDescription()
        {
            if (make_inputDescription == null || make_inputDescription.label == null)
                return;

            // The description keeps its spaces, accepts empty text and has no check step. Only the
            // first 32 characters are stored, and the label is not rewritten, so a 40-character
            // entry still shows 40 while make_GuildDescriptoon holds 32.
            make_GuildDescriptoon = make_inputDescription.label.text;
            make_GuildDescriptoon = make_GuildDescriptoon.Substring(0, Mathf.Min(32, make_GuildDescriptoon.Length));
        }

        public void OnClicked_GuildNameCheck()
        {
            // Only the length of the trimmed name is tested: "A" leaves the check unset, and "AB"
            // sets it.
            if (make_GuildName.Length < 2)
                return;

            make_sprNameCheck.color = Color.white;
            make_isCheckedName = true;
        }
        public void OnClicked_GuildTagCheck()
        {
            // A tag needs one character after trimming. An empty tag never reaches make_GuildTag
            // because OnChanged_GuildTag returns on empty text.
            if (make_GuildTag.Length < 1)
                return;

            make_sprTagCheck.color = Color.white;
            make_isCheckedTag = true;
        }
        public void OnClicked_GuildEmblem()
        {
            // Opens the shared popup without changing guildInfoChangeType. It stays None here, so
            // Save copies the picks into the Make emblem.
            if (goEmblemPopup != null)
                goEmblemPopup.SetActive(true);
        }

        public void OnChanged_MakeToggle()
        {
            if (makeToggleGroupIndex == 0) return;
            UIToggle toggle = UIToggle.GetActiveToggle(makeToggleGroupIndex);
            if (toggle == null) return;
        }

        public void OnClicked_MakeGuild()
        {
            if (!make_isCheckedName && !make_isCheckedTag)
            {
                return;
            }

            if (!make_isCheckedName)
            {
                return;
            }
            if (!make_isCheckedTag)
            {
                return;
            }
        }

        void InitJoinToggle(Transform trRoot)
        {
            // The parameter is reused to point at the "Tab" child, so the caller's root is not
            // searched any further.
            trRoot = NxActorBase.FindObjectByNameBFS(trRoot, "Tab");
            if (trRoot == null)
                return;

            UIToggle[] arrUIToggle = trRoot.GetComponentsInChildren<UIToggle>();
            for (int i = 0; i < arrUIToggle.Length; i++)
            {
                // Every toggle gets the same handler. The group field ends up with the last
                // toggle's group, so all Join tab toggles are expected to share it.
                JoinToggleGroup = arrUIToggle[i].group;
                arrUIToggle[i].onChange.Add(new EventDelegate(OnChangedToggle_Join));
            }
        }
        public void OnChangedToggle_Join()
        {
            // Group 0 is not used for lookup. The active toggle in the group then decides the
            // panel.
            if (JoinToggleGroup == 0) return;
            UIToggle toggle = UIToggle.GetActiveToggle(JoinToggleGroup);
            if (toggle == null) return;

            bool isJoinTab = false;
            // A toggle whose name contains "Join" shows the list panel, and any other toggle, such
            // as "MakeToggle", shows the Make form instead.
            if (toggle.name.Contains("Join"))
                isJoinTab = true;

            goJoinDetail.SetActive(isJoinTab);
            goMakeDetail.SetActive(!isJoinTab);
        }

        void InitEmblemPopup(Transform trRoot)
        {
            goEmblemPopup = trRoot.gameObject;

            UIButton[] arrBtn = trRoot.GetComponentsInChildren<UIButton>();
            for (int i = 0, count = arrBtn.Length; i < count; i++)
            {
                // Only Save and Cancel are wired in this loop. The list buttons are wired below by
                // their scroll-view parent.
                if (arrBtn[i].name.Contains("Save"))
                    arrBtn[i].onClick.Add(new EventDelegate(OnClicked_EmblemPopupSave));
                else if (arrBtn[i].name.Contains("Cancel"))
                    arrBtn[i].onClick.Add(new EventDelegate(OnClicked_EmblemPopupCancel));
            }

            // init emblem popup
            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Border");
            if (trCtrl != null)
            {
                sprEmeblemPopup_Border = trCtrl.GetComponent<UISprite>();
                if (sprEmeblemPopup_Border != null)
                    sprEmeblemPopup_Border.spriteName = string.Empty;
            }
            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "Icon");
            if (trCtrl != null)
            {
                sprEmeblemPopup_Icon = trCtrl.GetComponent<UISprite>();
                if (sprEmeblemPopup_Icon != null)
                    sprEmeblemPopup_Icon.spriteName = string.Empty;
            }
            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "BorderList");
            if (trCtrl != null)
            {
                UIDragScrollView[] arrScrollBtn = trCtrl.GetComponentsInChildren<UIDragScrollView>();
                for (int i = 0, count = arrScrollBtn.Length; i < count; i++)
                {
                    // Each scrollable entry that also has a UIButton is bound by method name and
                    // passes its own UISprite. A pick therefore copies that entry's sprite name
                    // into the preview.
                    UIButton btn = arrScrollBtn[i].GetComponent<UIButton>();
                    if (btn != null)
                        btn.onClick.AddDelegate(this, "OnClicked_EmblemPopupBorder", btn.GetComponent<UISprite>());
                }
            }
            trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "IconList");
            if (trCtrl != null)
            {
                UIDragScrollView[] arrScrollBtn = trCtrl.GetComponentsInChildren<UIDragScrollView>();
                for (int i = 0, count = arrScrollBtn.Length; i < count; i++)
                {
                    UIButton btn = arrScrollBtn[i].GetComponent<UIButton>();
                    if (btn != null)
                        btn.onClick.AddDelegate(this, "OnClicked_EmblemPopupIcon", btn.GetComponent<UISprite>());
                }
            }

            // Deactivated last, after every child lookup, because inactive children are skipped by
            // the default component searches above.
            goEmblemPopup.SetActive(false);
        }
        public void OnClicked_EmblemPopupBorder(UISprite spr)
        {
            if (sprEmeblemPopup_Border == null)
                return;

            // On the first pick, while the preview is still blank, the first HHUILabel under the
            // preview's parent is switched on. Later picks skip this because the preview already
            // has a name.
            if (string.IsNullOrEmpty(sprEmeblemPopup_Border.spriteName))
            {
                HHUILabel uiLabel = sprEmeblemPopup_Border.transform.parent.GetComponentInChildren<HHUILabel>();
                if (uiLabel != null)
                    uiLabel.gameObject.SetActive(true);
            }

            sprEmeblemPopup_Border.spriteName = spr.spriteName;
            // Resizes the preview to the newly chosen sprite, so entries of different sizes show
            // at their own size.
            sprEmeblemPopup_Border.MakePixelPerfect();
        }
        public void OnClicked_EmblemPopupIcon(UISprite spr)
        {
            if (sprEmeblemPopup_Icon == null)
                return;

            // Same first-pick rule as the border, applied to the icon preview.
            if (string.IsNullOrEmpty(sprEmeblemPopup_Icon.spriteName))
            {
                HHUILabel uiLabel = sprEmeblemPopup_Icon.transform.parent.GetComponentInChildren<HHUILabel>();
                if (uiLabel != null)
                    uiLabel.gameObject.SetActive(true);
            }

            sprEmeblemPopup_Icon.spriteName = spr.spriteName;
            sprEmeblemPopup_Icon.MakePixelPerfect();
        }
        public void OnClicked_EmblemPopupSave()
        {
            goEmblemPopup.SetActive(false);

            // None means the popup came from the Make form, so the chosen border and icon are
            // copied into its emblem sprites. After a My Guild emblem change, the field is only
            // reset.
            if (guildInfoChangeType == GuildInfoChangeType.None)
            {
                if (make_sprEmblemBorder != null && sprEmeblemPopup_Border != null)
                {
                    make_sprEmblemBorder.spriteName = sprEmeblemPopup_Border.spriteName;
                    make_sprEmblemBorder.MakePixelPerfect();
                }

                if (make_sprEmblemIcon != null && sprEmeblemPopup_Icon != null)
                {
                    make_sprEmblemIcon.spriteName = sprEmeblemPopup_Icon.spriteName;
                    make_sprEmblemIcon.MakePixelPerfect();
                }
            }
            else
            {
                guildInfoChangeType = GuildInfoChangeType.None;
            }
        }
        public void OnClicked_EmblemPopupCancel()
        {
            goEmblemPopup.SetActive(false);
            // Cancel leaves the previews as they are, so reopening the popup shows the last picks.
            // Resetting the type makes the next Save count as a Make form Save unless a menu sets
            // it again.
            guildInfoChangeType = GuildInfoChangeType.None;
        }

        void InitMyGuildTab()
        {
            Transform trMyGuild = NxActorBase.FindObjectByNameBFS(transform, "MyGuildTab");
            if (trMyGuild == null)
                return;

            goMyGuildTab = trMyGuild.gameObject;

            // toggle tab
            InitGuildToggle(trMyGuild);

            // find Info
            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trMyGuild, "Info");
            if (trCtrl != null)
                InitInfo(trCtrl);
        }
        void InitInfo(Transform trRoot)
        {
            goInfoDetail = trRoot.gameObject;

            Transform trMenu = NxActorBase.FindObjectByNameBFS(trRoot, "MasterMenu");
            // Only the master menu is shown and wired. Officer and member menus are hidden and get
            // no handlers, because InitInfo_GuildMenu returns right after deactivating them.
            if (trMenu != null)
                InitInfo_GuildMenu(trMenu, true);

            trMenu = NxActorBase.FindObjectByNameBFS(trRoot, "OfficerMenu");
            if (trMenu != null)
                InitInfo_GuildMenu(trMenu, false);

            trMenu = NxActorBase.FindObjectByNameBFS(trRoot, "MemberMenu");
            if (trMenu != null)
                InitInfo_GuildMenu(trMenu, false);
        }
        void InitInfo_GuildMenu(Transform trRoot, bool isActive)
        {
            trRoot.gameObject.SetActive(isActive);

            if (!isActive)
                return;

            UIButton[] arrUIButton = trRoot.GetComponentsInChildren<UIButton>();
            for (int i = 0; i < arrUIButton.Length; i++)
            {
                // Buttons are matched by name substring in this order. "ChangeName" is tested
                // without the "btn" prefix, so a name such as "btnChangeNameSave" would be taken
                // as a name change before the Save test is reached.
                if (arrUIButton[i].name.Contains("btnChangeEmblem"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeEmblem));
                else if (arrUIButton[i].name.Contains("ChangeName"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeName));
                else if (arrUIButton[i].name.Contains("btnChangeTag"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeTag));
                else if (arrUIButton[i].name.Contains("btnChangeDescription"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeDiscription));
                else if (arrUIButton[i].name.Contains("btnDisband"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_Disband));
                else if (arrUIButton[i].name.Contains("btnUnsuspend"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_Unsuspend));
                else if (arrUIButton[i].name.Contains("btnChangeSave"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeSave));
                else if (arrUIButton[i].name.Contains("btnChangeCancel"))
                    arrUIButton[i].onClick.Add(new EventDelegate(OnClicked_GuildMenu_ChangeCancel));
            }

            Transform trCtrl = NxActorBase.FindObjectByNameBFS(trRoot, "ChangePopup");
            if (trCtrl != null)
            {
                // Only the popup under the master menu is kept, since the other menus return
                // before this point.
                info_goChangePopup = trCtrl.gameObject;
                info_goChangePopup.SetActive(false);

                info_inputChange = trCtrl.GetComponentInChildren<UIInput>();
                info_lblChangePopup = trCtrl.GetComponentInChildren<HHUILabel>();
            }
        }
        void OpenChangePopup()
        {
            // Callers set guildInfoChangeType first, because the label and input text are chosen
            // from it. Any type other than Name, Tag or Description leaves both as they are, and
            // the popup is still shown.
            if (info_goChangePopup == null)
                return;

            if (info_lblChangePopup != null)
            {
                if (guildInfoChangeType == GuildInfoChangeType.Name)
                    info_lblChangePopup.SetLocalizedText(string.Empty);
                else if (guildInfoChangeType == GuildInfoChangeType.Tag)
                    info_lblChangePopup.SetLocalizedText(string.Empty);
                else if (guildInfoChangeType == GuildInfoChangeType.Description)
                    info_lblChangePopup.SetLocalizedText(string.Empty);
            }
            if (info_inputChange != null && info_inputChange.label != null)
            {
                if (guildInfoChangeType == GuildInfoChangeType.Name)
                    info_inputChange.label.text = string.Empty;
                else if (guildInfoChangeType == GuildInfoChangeType.Tag)
                    info_inputChange.label.text = string.Empty;
                else if (guildInfoChangeType == GuildInfoChangeType.Description)
                    info_inputChange.label.text = string.Empty;
            }

            info_goChangePopup.SetActive(true);
        }

        public void OnClicked_GuildMenu_ChangeEmblem()
        {
            if (goEmblemPopup != null)
                goEmblemPopup.SetActive(true);

            // Marking the type as Emblem makes the popup's Save skip the Make form emblem and only
            // reset the type.
            guildInfoChangeType = GuildInfoChangeType.Emblem;
        }
        public void OnClicked_GuildMenu_ChangeName()
        {
            guildInfoChangeType = GuildInfoChangeType.Name;
            OpenChangePopup();
        }
        public void OnClicked_GuildMenu_ChangeTag()
        {
            guildInfoChangeType = GuildInfoChangeType.Tag;
            OpenChangePopup();
        }
        public void OnClicked_GuildMenu_ChangeDiscription()
        {
            guildInfoChangeType = GuildInfoChangeType.Description;
            OpenChangePopup();
        }
        public void OnClicked_GuildMenu_Disband()
        {
        }
        public void OnClicked_GuildMenu_Unsuspend()
        {
        }
        public void OnClicked_GuildMenu_ChangeSave()
        {
            // Save and Cancel both hide the popup and reset the type, so a later emblem popup Save
            // counts as coming from the Make form again.
            info_goChangePopup.SetActive(false);
            guildInfoChangeType = GuildInfoChangeType.None;
        }
        public void OnClicked_GuildMenu_ChangeCancel()
        {
            info_goChangePopup.SetActive(false);
            guildInfoChangeType = GuildInfoChangeType.None;
        }

        void InitGuildToggle(Transform trRoot)
        {
            // As in InitJoinToggle, the last toggle's group is kept and every toggle shares one
            // handler.
            trRoot = NxActorBase.FindObjectByNameBFS(trRoot, "Tab");
            if (trRoot == null)
                return;

            UIToggle[] arrUIToggle = trRoot.GetComponentsInChildren<UIToggle>();
            for (int i = 0; i < arrUIToggle.Length; i++)
            {
                GuildToggleGroup = arrUIToggle[i].group;
                arrUIToggle[i].onChange.Add(new EventDelegate(OnChangedToggle_Guild));
            }
        }
        public void OnChangedToggle_Guild()
        {
            if (GuildToggleGroup == 0) return;
            UIToggle toggle = UIToggle.GetActiveToggle(GuildToggleGroup);
            if (toggle == null) return;

            bool isGuildInfoTab = false;
            // The Info panel shows only while a toggle whose name contains "Info" is active. Any
            // other active toggle hides it, and this handler shows nothing in its place.
            if (toggle.name.Contains("Info"))
                isGuildInfoTab = true;

            goInfoDetail.SetActive(isGuildInfoTab);
        }

        /// <summary>
        /// Records which My Guild edit is open. Emblem is set by the emblem menu button, and Name,
        /// Tag and Description are set by the buttons that open the text-change popup.
        /// </summary>
        enum GuildInfoChangeType
        {
            None,
            Name,
            Tag,
            Description,
            Emblem,
        }
    }
}
