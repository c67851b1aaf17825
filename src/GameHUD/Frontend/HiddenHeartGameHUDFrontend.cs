/*
 * Two Unity UI components live here. HHWaveDefenseLoadingScene is a loading screen that shows the
 * premium character from HHArchetypeDataManager: its name, grade icons, class, background, skill
 * icons and stats. HHRefineryCombine is a refinery panel where the player picks crests into
 * ingredient slots and combines the first two on the server. Both fill any unassigned inspector
 * references at startup by a breadth-first name search under their own transform. In the refinery
 * panel, the selection list drives the slot visuals and price display. Delegates report cleared,
 * consumed and newly created crests to the owning scene.
 */
namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    using Telnolor.Core;
    using Telnolor.HiddenHeart.Archetype;
    using Telnolor.HiddenHeart.CustomUI;
    using CYRATIA.Unity.Client;
    using static CYRATIA.Unity.Client.HHProtocol;
    using Telnolor.Helper;
    using Telnolor.Helper.GameAnalytics;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Loading screen that describes the premium character. Unset references are looked up in
    /// Start, and the widgets are filled once from the archetype data.
    /// </summary>
    public class HHWaveDefenseLoadingScene : HHLoadingScene
    {
        /// <summary>
        /// Prefab that is instantiated once per grade point under RankIcons. It must carry a
        /// UIWidget and a UISprite, and SetCharacterInfoGrade does nothing while it is null.
        /// </summary>
        public GameObject GradeIconPrefab;

        public HHUILabel lblPremiumCharName;
        public Transform RankIcons;
        public UISprite sprCharacterCategory;
        public HHUILabel lblCharacterCategory;
        public UITexture texFullShot;
        public HHUILabel lblLevel;
        public HHUILabel lblAttackPower;
        public HHUILabel lblDefencePower;
        public HHUILabel lblHealthPower;
        public HHUILabel lblAttackSpeed;
        public UITexture Skill0;
        public UITexture Skill1;
        public UITexture Skill2;
        public UITexture Skill3;
        public UISprite sprBackground;

        protected override void Start()
        {
            // The base loading-scene setup runs before any lookup or data binding.
            base.Start();

            // One scratch variable is reused for every name lookup. Each result is checked for
            // null before a component is read, so a missing object leaves its field null, and the
            // later binding skips it.
            Transform transform = null;
            if (null == lblPremiumCharName)
            {
                transform = NxActorBase.FindObjectByNameBFS(base.transform, "lblPremiumCharName");
                if (null != transform)
                    lblPremiumCharName = transform.GetComponent<HHUILabel>();
            }
            if (null == RankIcons)
            {
                RankIcons = NxActorBase.FindObjectByNameBFS(base.transform, "RankIcons");
            }

            if (null == sprCharacterCategory)
            {
                transform = NxActorBase.FindObjectByNameBFS(base.transform, "sprCharacterCategory");
                if (null != transform)
                    sprCharacterCategory = transform.GetComponent<UISprite>();
            }
            if (null == lblCharacterCategory)
            {
                transform = NxActorBase.FindObjectByNameBFS(base.transform, "lblCharacterCategory");
                if (null != transform)
                    lblCharacterCategory = transform.GetComponent<HHUILabel>();
            }

            // The stat labels, skill textures and full-shot texture are searched only inside
            // StatusContainer. If that container is missing, all of them stay null unless they
            // were assigned in the inspector.
            Transform statusTransform = NxActorBase.FindObjectByNameBFS(base.transform, "StatusContainer");
            if (statusTransform != null)
            {
                if (null == lblLevel)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "lblLevel");
                    if (null != transform)
                        lblLevel = transform.GetComponent<HHUILabel>();
                }
                if (null == lblAttackPower)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "lblAttackPower");
                    if (null != transform)
                        lblAttackPower = transform.GetComponent<HHUILabel>();
                }
                if (null == lblDefencePower)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "lblDefencePower");
                    if (null != transform)
                        lblDefencePower = transform.GetComponent<HHUILabel>();
                }
                if (null == lblHealthPower)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "lblHealthPower");
                    if (null != transform)
                        lblHealthPower = transform.GetComponent<HHUILabel>();
                }
                if (null == lblAttackSpeed)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "lblAttackSpeed");
                    if (null != transform)
                        lblAttackSpeed = transform.GetComponent<HHUILabel>();
                }

                // Skill slots take the UITexture from the named object or a descendant, because
                // the icon texture can sit on a child.
                if (null == Skill0)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "Skill0");
                    if (null != transform)
                        Skill0 = transform.GetComponentInChildren<UITexture>();
                }
                if (null == Skill1)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "Skill1");
                    if (null != transform)
                        Skill1 = transform.GetComponentInChildren<UITexture>();
                }
                if (null == Skill2)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "Skill2");
                    if (null != transform)
                        Skill2 = transform.GetComponentInChildren<UITexture>();
                }
                if (null == Skill3)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "Skill3");
                    if (null != transform)
                        Skill3 = transform.GetComponentInChildren<UITexture>();
                }

                if (null == texFullShot)
                {
                    transform = NxActorBase.FindObjectByNameBFS(statusTransform, "texFullShot");
                    if (null != transform)
                        texFullShot = transform.GetComponent<UITexture>();
                }
            }

            if (null == sprBackground)
            {
                transform = NxActorBase.FindObjectByNameBFS(base.transform, "Background");
                if (null != transform)
                    sprBackground = transform.GetComponent<UISprite>();
            }

            // Binding runs last, so it sees every reference resolved above.
            SetupPremiumGacha();
        }

        /// <summary>
        /// Fills the screen from the premium character info. If the info is null, nothing is
        /// changed. If the character archetype exists, its category, class and skills drive the
        /// visuals. Otherwise a fallback "UNKNOWN" presentation is used. The level and stat labels
        /// are set from the info in both cases.
        /// </summary>
        private void SetupPremiumGacha()
        {
            cgt_PremiumCharInfo info = NxSingleton<HHArchetypeDataManager>.instance.GetPremiumCharInfo();
            if (null == info)
            {
                return;
            }

            HHGameHUDHelper helper = NxSingleton<HHGameHUDHelper>.instance;

            HHCharacterInfoArchetype info_archetype = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(info.CID);
            if (null != info_archetype)
            {
                if (null != lblPremiumCharName)
                {
                    string text_value = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(info_archetype.CID);
                    lblPremiumCharName.SetText(text_value);
                }
                if (null != RankIcons)
                {
                    SetCharacterInfoGrade(RankIcons, info_archetype.Grade, 0);
                }
                if (null != sprCharacterCategory)
                {
                    // The sprite name is built from the category enum name, so the atlas must
                    // contain a "CharType_" sprite for each category value.
                    sprCharacterCategory.spriteName = string.Format("CharType_{0}", info_archetype.GetCharacterCategory.ToString());
                }
                if (null != lblCharacterCategory)
                {
                    // The stored Class integer is cast to CharacterClass to form a localization
                    // key such as CLASS_ followed by the enum name.
                    lblCharacterCategory.SetLocalizedText(string.Format("CLASS_{0}", ((CharacterClass)info_archetype.Class).ToString()));
                }

                if (null != sprBackground)
                {
                    sprBackground.spriteName = string.Format("Loading_BG_{0}", info_archetype.GetCharacterCategory.ToString());
                    // The white tint shows the category background in its own colours. The
                    // fallback branch tints it black instead.
                    sprBackground.color = Color.white;
                }

                // The fields are copied into an array so one loop can address them by index.
                UITexture[] skill_textures = { Skill0, Skill1, Skill2, Skill3 };
                // At most four skills are shown even if DefaultInventory is longer. With two
                // inventory entries, only Skill0 and Skill1 are set, and the rest keep their
                // current texture.
                int loop_count = Mathf.Min(4, info_archetype.DefaultInventory.Length);
                for (int i = 0; i < loop_count; i++)
                {
                    HHSkillInventoryArchetype skill_info = NxSingleton<HHArchetypeDataManager>.instance.GetSkillInfo(info_archetype.DefaultInventory[i]);
                    if (null != skill_info && null != skill_textures[i])
                    {
                        helper.SetSkill(skill_info.Icon, ref skill_textures[i]);
                    }
                }

                if (null != lblAttackSpeed)
                {
                    lblAttackSpeed.SetLocalizedText(NxSingleton<HHArchetypeDataManager>.instance.GetAttackSpeedLocalizedTextKey(info.CID));
                }
            }
            else
            {
                // The "UNKNOWN" text serves as the fallback for both the category label and the
                // attack-speed label.
                HHLocalizedTextArchetype localizedText = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("UNKNOWN");

                if (null != lblPremiumCharName)
                {
                    // Without an archetype, the name comes from the info's own HumanReadableText
                    // rather than from localized character names.
                    lblPremiumCharName.SetText(info.HumanReadableText);
                }
                if (null != RankIcons)
                {
                    // One grade icon is shown as a neutral placeholder.
                    SetCharacterInfoGrade(RankIcons, 1, 0);
                }
                if (null != sprCharacterCategory)
                {
                    sprCharacterCategory.spriteName = string.Empty;
                }
                if (null != lblCharacterCategory)
                {
                    lblCharacterCategory.SetLocalizedText(localizedText);
                }

                if (null != sprBackground)
                {
                    sprBackground.spriteName = string.Format("Loading_BG_{0}", CharacterCategory.Melee.ToString());
                    sprBackground.color = Color.black;
                }

                if (null != lblAttackSpeed)
                {
                    lblAttackSpeed.SetLocalizedText(localizedText);
                }
            }

            if (null != texFullShot)
            {
                helper.SetPicture(info.CID, ref this.texFullShot);
            }
            if (null != lblLevel)
            {
                // MaxLevel is split as a base level plus a fixed bonus of 5. For example, a
                // MaxLevel of 60 is shown as "Lv. 55 + 5".
                lblLevel.SetText(string.Format("Lv. {0} + {1}", info.MaxLevel - 5, 5));
            }
            if (null != lblHealthPower)
            {
                // The #,##0 format groups thousands. For example, 12345 becomes "12,345" using the
                // current culture's separator.
                lblHealthPower.SetText(string.Format("{0:#,##0}", info.MaxHP));
            }
            if (null != lblAttackPower)
            {
                lblAttackPower.SetText(string.Format("{0:#,##0}", info.MaxAttack));
            }
            if (null != this.lblDefencePower)
            {
                // Physical and magical defence share one label, written as physical / magical.
                lblDefencePower.SetText(string.Format("{0:#,##0} / {1:#,##0}", info.MaxPhysicalDefence, info.MaxMagicalDefence));
            }
        }

        /// <summary>
        /// Rebuilds the grade row under root with one prefab copy per grade point, centred on the
        /// root. The spacing shrinks to fit the root's BoxCollider width. If depth is non-zero,
        /// each sprite's depth is set to depth + 1. The only caller passes 0, which keeps the
        /// prefab's depth.
        /// </summary>
        private void SetCharacterInfoGrade(Transform root, int grade, int depth)
        {
            if (null == root || null == GradeIconPrefab)
                return;

            // Destroy is deferred until the end of the frame, so childCount stays stable while
            // this loop removes every old icon by index.
            for (int i = 0; i < root.childCount; ++i)
            {
                UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
            }

            // A grade of 0 leaves the row empty after clearing.
            if (0 == grade)
                return;

            // Icons are spaced at 80% of the prefab width so neighbours overlap slightly. The
            // offset is half the total span, so the first icon sits at the left end.
            float width = GradeIconPrefab.GetComponent<UIWidget>().width * 0.8f;
            float offset = width * (grade - 1) * 0.5f;
            // The usable width is the collider width minus one icon, so the outer icons stay
            // inside the collider.
            float root_width = root.GetComponent<BoxCollider>().size.x - GradeIconPrefab.GetComponent<UIWidget>().width;
            // If the natural span does not fit, it is clamped and the spacing is recomputed. For
            // example, with a prefab width of 40, a grade of 5 and a collider width of 120: the
            // spacing is 32, the offset is 64, and the usable width is 80. Since 64 > 40, the
            // offset becomes 40 and the spacing becomes 20.
            if (offset > root_width * 0.5f)
            {
                offset = root_width * 0.5f;
                width = root_width / (grade - 1);
            }
            for (int i = 0; i < grade; ++i)
            {
                GameObject comp = NGUITools.AddChild(root.gameObject, GradeIconPrefab);
                comp.name = string.Format("Grade_{0}", i + 1);
                // Vector3.left times the offset gives x = -offset. Subtracting the spacing each
                // step walks right. In the example above, the x positions are -40, -20, 0, 20, 40.
                comp.transform.localPosition = Vector3.left * offset;
                offset -= width;

                UISprite sprite = comp.GetComponent<UISprite>();
                if (0 != depth)
                {
                    sprite.depth = depth + 1;
                }
            }
        }
    }

    /// <summary>
    /// Refinery panel for combining crests. The owner pushes crests in through InsertCrest. The
    /// panel mirrors the selection into the ingredient slots and the price. On confirmation it
    /// sends the first two selections to the server and reports the outcome through the delegates.
    /// </summary>
    public class HHRefineryCombine : HHFrontendBase
    {
        [SerializeField]
        public IngredientObj[] IngredientObjs;
        public UISprite sprPlus;
        public UISprite sprCurrency;
        public UILabel lblPrice;
        public UIButton btnCombine;

        /// <summary>
        /// Called for each selected crest that the panel drops, when the panel is re-enabled or a
        /// slot is cleared, so the owner can update its own state for that crest.
        /// </summary>
        public HHRefineryScene.VoidDelegateCrestInfo ClearSelectCrest;
        /// <summary>
        /// Selected crests in slot order. Index i is drawn in IngredientObjs[i]. The list never
        /// grows past IngredientObjs.Length through InsertCrest.
        /// </summary>
        private List<HHCrestItemInfo> SelectCrestInfos = new List<HHCrestItemInfo>();
        /// <summary>
        /// Combine rules and price looked up from the first selected crest. The price is shown
        /// whenever this is non-null.
        /// </summary>
        private cgt_CrestCompoundInfo CrestCompoundInfo;
        /// <summary>
        /// Called once for each of the two crests consumed by a successful combine.
        /// </summary>
        public HHRefineryScene.VoidDelegateCrestInfo UsedCrestInfo;
        /// <summary>
        /// Called with the crest created by a successful combine.
        /// </summary>
        public HHRefineryScene.VoidDelegateCrestInfo NewCrestInfo;

        public float CrestIconScale = 1f;

        /// <summary>
        /// Setting this to true activates the panel and resets the selection. Setting it to false
        /// only deactivates the object.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                return this.gameObject.activeSelf;
            }
            set
            {
                this.gameObject.SetActive(value);

                if (value == true)
                {
                    Active();
                }
            }
        }

        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Resolves unassigned references. IngredientObjs is rebuilt from the "Ingredient" children
        /// only when it is empty or its first entry has no icon.
        /// </summary>
        public void Init()
        {
            Transform ts = null;
            if (0 == this.IngredientObjs.Length || null == IngredientObjs[0].icon)
            {
                ts = NxActorBase.FindObjectByNameBFS(this.transform, "Ingredient");
                if (null != ts)
                {
                    IngredientObjs = new IngredientObj[ts.childCount - 1];
                    // Each child's name is parsed as its slot index. Children without an HHUILabel
                    // are skipped. The label's current key is kept so an empty slot can restore
                    // its placeholder text.
                    for (int i = 0; i < ts.childCount; ++i)
                    {
                        Transform comp = ts.GetChild(i);

                        HHUILabel label = comp.GetComponentInChildren<HHUILabel>();
                        if (null == label)
                            continue;

                        IngredientObj ingredientObj = new IngredientObj();
                        ingredientObj.label = label;
                        ingredientObj.LocalizedTextKey = label.LocalizedTextKey;
                        ingredientObj.icon = comp.GetComponent<UITexture>();
                        if (null != ingredientObj.icon)
                        {
                            ingredientObj.icon.enabled = false;
                        }
                        UIButton button = comp.GetComponentInChildren<UIButton>();
                        if (null != button)
                        {
                            // The clear button passes the slot's name, which
                            // OnClicked_ClearCombineCrest parses back into an index.
                            button.onClick.AddDelegateExt(this.OnClicked_ClearCombineCrest, comp, typeof(string), "name");
                        }

                        int index = comp.name.ToIntegerEx();
                        this.IngredientObjs[index] = ingredientObj;
                    }
                }
            }

            if (null == sprPlus)
            {
                ts = NxActorBase.FindObjectByNameBFS(this.transform, "Plus");
                if (null != ts)
                {
                    sprPlus = ts.GetComponent<UISprite>();
                }
            }

            if (null == lblPrice)
            {
                ts = NxActorBase.FindObjectByNameBFS(this.transform, "lblPrice");
                if (null != ts)
                {
                    lblPrice = ts.GetComponent<UILabel>();
                    if (null != lblPrice)
                    {
                        lblPrice.text = "0";
                    }
                }
            }

            if (null == ts)
            {
                ts = NxActorBase.FindObjectByNameBFS(this.transform, "btnCombine");
                if (null != ts)
                {
                    this.btnCombine = ts.GetComponent<UIButton>();
                    if (null != this.btnCombine)
                    {
                        this.btnCombine.onClick.AddDelegateExt(OnClickedCombineCrest);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the whole selection, notifying the owner for each crest before the list is
        /// cleared, then redraws.
        /// </summary>
        private void Active()
        {
            if (null != this.ClearSelectCrest)
            {
                for (int i = 0, count = this.SelectCrestInfos.Count; i < count; ++i)
                {
                    this.ClearSelectCrest(this.SelectCrestInfos[i]);
                }
            }
            this.SelectCrestInfos.Clear();

            SetCombineInfo();
        }

        /// <summary>
        /// Redraws the slots, then greys the plus sign when nothing is selected. Finally it shows
        /// the currency icon and formatted charge, or hides them when there is no compound info.
        /// </summary>
        private void SetCombineInfo()
        {
            SetIngredientObjects();

            if (null != sprPlus)
            {
                if (SelectCrestInfos.Count == 0)
                {
                    sprPlus.color = Color.grey;
                }
                else
                {
                    sprPlus.color = Color.white;
                }
            }

            if (null != lblPrice && null != this.CrestCompoundInfo)
            {
                this.sprCurrency.gameObject.SetActive(true);

                lblPrice.text = this.CrestCompoundInfo.Charge.ToString("#,##0");
                // The currency icon and price label are re-laid out together after the text
                // changes, since the label width depends on the price.
                HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { sprCurrency, lblPrice });
            }
            else
            {
                sprCurrency.gameObject.SetActive(false);
                lblPrice.text = string.Empty;
            }
        }

        /// <summary>
        /// Slots beyond the selection count are reset to the empty frame, a hidden icon and the
        /// placeholder text. Filled slots show the crest icon, a frame named by the two-digit grade
        /// (for example, grade 3 gives CrestFrame03) and the crest's form name.
        /// </summary>
        private void SetIngredientObjects()
        {
            for (int i = 0; i < this.IngredientObjs.Length; i++)
            {
                if (this.SelectCrestInfos.Count <= i)
                {
                    if (null != this.IngredientObjs[i].icon)
                    {
                        this.IngredientObjs[i].icon.enabled = false;
                    }
                    if (null != this.IngredientObjs[i].label)
                    {
                        this.IngredientObjs[i].label.SetLocalizedText(this.IngredientObjs[i].LocalizedTextKey);
                    }
                    this.IngredientObjs[i].frame.spriteName = "ItemSlot";
                }
                else
                {
                    if (null != this.IngredientObjs[i].icon)
                    {
                        this.IngredientObjs[i].icon.enabled = true;
                        NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(this.SelectCrestInfos[i], ref this.IngredientObjs[i].icon);
                    }
                    this.IngredientObjs[i].frame.spriteName = string.Format("CrestFrame{0:00}", this.SelectCrestInfos[i].ItemGrade);
                    if (null != this.IngredientObjs[i].label)
                    {
                        this.IngredientObjs[i].label.text = HHGameHUDHelper.GetCrestFormName(this.SelectCrestInfos[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a crest. A crest that is already selected is removed, and true is returned.
        /// Otherwise the crest is added only if a slot is free and it passes the compound rules. It
        /// returns false when the panel is full or the crest is rejected.
        /// </summary>
        public bool InsertCrest(HHCrestItemInfo CrestInfo)
        {
            if (SelectCrestInfos.Contains(CrestInfo))
            {
                SelectCrestInfos.Remove(CrestInfo);
                SetCombineInfo();
                return true;
            }

            if (SelectCrestInfos.Count < IngredientObjs.Length)
            {
                // The compound info always comes from the first crest, so the incoming crest is
                // used only when it would become the first.
                if (0 == SelectCrestInfos.Count)
                {
                    CrestCompoundInfo = this.ArchetypeDataMgr.GetCrestCompoundInfo(CrestInfo.StatType, CrestInfo.ItemGrade);
                }
                else
                {
                    CrestCompoundInfo = this.ArchetypeDataMgr.GetCrestCompoundInfo(SelectCrestInfos[0].StatType, SelectCrestInfos[0].ItemGrade);
                }

                // The crest is rejected when no compound info exists, or when a first crest's
                // enchant level is below T_EnchantLv, or when a later crest has a lower grade than
                // the first and an enchant level below M_EnchantLv. The compound info assigned
                // above stays set even on rejection.
                if (null == CrestCompoundInfo ||
                    (0 == SelectCrestInfos.Count && null != CrestCompoundInfo && CrestCompoundInfo.T_EnchantLv > CrestInfo.EnchantLv) ||
                    (0 < SelectCrestInfos.Count && SelectCrestInfos[0].ItemGrade > CrestInfo.ItemGrade && null != CrestCompoundInfo && CrestCompoundInfo.M_EnchantLv > CrestInfo.EnchantLv))
                {
                    HHPopupMessage popupMessage = HudCtrl.NewMessageBox();
                    if (null != popupMessage)
                    {
                        popupMessage.InitLocalizedText("COMBINE_WARNING_POPUP", 8);
                    }
                    return false;
                }

                SelectCrestInfos.Add(CrestInfo);
                SetCombineInfo();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears one slot by index. A -1 parse result, an index past the slots, or an empty slot
        /// is ignored.
        /// </summary>
        public void OnClicked_ClearCombineCrest(object arg)
        {
            string name = (string)arg;
            int index = name.ToIntegerEx();
            if (-1 == index)
                return;

            if (this.IngredientObjs.Length <= index || this.SelectCrestInfos.Count <= index)
                return;

            if (null != this.ClearSelectCrest)
            {
                this.ClearSelectCrest(this.SelectCrestInfos[index]);
            }
            this.SelectCrestInfos.RemoveAt(index);
            this.SetCombineInfo();
        }

        /// <summary>
        /// Asks for confirmation before combining. At least two crests must be selected, and only
        /// the first two are used. The message arguments are the two form names, the first crest's
        /// grade plus one, and the localized stat name.
        /// </summary>
        public void OnClickedCombineCrest()
        {
            if (SelectCrestInfos.Count < 2)
            {
                HHPopupMessage a = HudCtrl.NewMessageBox();
                if (a != null)
                {
                    a.InitLocalizedText("CREST_COMBINE_WARNING", 8);
                }
                return;
            }

            string format = string.Empty;
            HHLocalizedTextArchetype localizedText = null;
            // Stat types outside the three cases leave the stat text empty.
            switch ((MainStatType)SelectCrestInfos[0].StatType)
            {
                case MainStatType.Strength:
                    localizedText = this.ArchetypeDataMgr.GetLocalizedText("STRENGTH");
                    break;
                case MainStatType.Dexterity:
                    localizedText = this.ArchetypeDataMgr.GetLocalizedText("DEXTERITY");
                    break;
                case MainStatType.Wisdom:
                    localizedText = this.ArchetypeDataMgr.GetLocalizedText("WISDOM");
                    break;
            }
            if (null != localizedText)
            {
                format = localizedText.TextValue;
            }

            localizedText = this.ArchetypeDataMgr.GetLocalizedText("CREST_COMBINE_MESSAGE");
            if (null != localizedText)
            {
                // {0}_{1}_{2}_{3} 合成是否继续
                localizedText.TextValue = string.Format(localizedText.TextValue, HHGameHUDHelper.GetCrestFormName(this.SelectCrestInfos[0]), HHGameHUDHelper.GetCrestFormName(this.SelectCrestInfos[1]), this.SelectCrestInfos[0].ItemGrade + 1, format);
                HHPopupMessage popupMessage = HudCtrl.NewMessageBox();
                if (null != popupMessage)
                {
                    popupMessage.Init(localizedText, 3);

                    // OK is wired to start the combine and then close the popup, in that order.
                    // Cancel only closes it.
                    popupMessage.AddDelegate(HHPopupMessage.eButtonType.Cancel, popupMessage.onClickedPopupClose);
                    popupMessage.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_CombineStart);
                    popupMessage.AddDelegate(HHPopupMessage.eButtonType.OK, popupMessage.onClickedPopupClose);
                }
            }
        }

        public void OnClicked_CombineStart()
        {
            ReqCompoundOwnedCrestItem();
        }

        private void ReqCompoundOwnedCrestItem()
        {
            // The response handler is set on the HttpClient before the request is sent, so the
            // reply is routed to ResCompoundOwnedCrestItem.
            HttpClient.ResponseDelegate = ResCompoundOwnedCrestItem;
            HttpClient.ReqCompoundOwnedCrestItem(SelectCrestInfos[0].OwnedCrestItemInfoIdx, SelectCrestInfos[0].ItemCode, SelectCrestInfos[1].OwnedCrestItemInfoIdx, SelectCrestInfos[1].ItemCode);
        }

        /// <summary>
        /// Parses the JSON reply and continues only when HudCtrl's error check passes. On failure,
        /// the selection is left unchanged.
        /// </summary>
        private void ResCompoundOwnedCrestItem(StringBuilder IncomingData)
        {
            CompoundOwnedCrestItemResponse response = JsonConvert.DeserializeObject<CompoundOwnedCrestItemResponse>(IncomingData.ToString());
            if (HudCtrl.HttpResponseErrorCheck(response) == true)
            {
                SuccessedCombineCrest(response);
            }
        }

        /// <summary>
        /// Applies a successful combine. It stores the returned player info, refreshes the wealth
        /// display, and reports the two consumed crests before the selection is cleared, since the
        /// callbacks read from the list. It then reports and shows the new crest, redraws the
        /// emptied panel and logs an analytics event.
        /// </summary>
        private void SuccessedCombineCrest(CompoundOwnedCrestItemResponse response)
        {
            NetworkPlayer.PlayerInfo = response.PlayerInfo;
            
            if (null != HHWealthInfo.instance)
            {
                HHWealthInfo.instance.SetWealthInfo();
            }

            if (null != this.UsedCrestInfo)
            {
                this.UsedCrestInfo(this.SelectCrestInfos[0]);
                this.UsedCrestInfo(this.SelectCrestInfos[1]);
            }
            // 체크 해제
            this.SelectCrestInfos.Clear();
            // 결과 데이터 추가
            HHCrestItemInfo newCrestInfo = new HHCrestItemInfo(response.compoundOwnedCrestItemInfo);
            // 결과 인벤적용
            if (null != this.NewCrestInfo)
            {
                this.NewCrestInfo(newCrestInfo);
            }
            HHRefineryScene.instance.OpenCrestPopup(newCrestInfo, HHCrestPopup.eCrestPopupType.Combine);
            SetCombineInfo(); //Refresh

            HHGameAnalyticsHelper.LogEvent("SuccessedCombineCrest", newCrestInfo.ItemCode, string.Format("ItemGrade: {0}, StatType: {1}, CrestItemType: {2}, CrestFormType: {3}", newCrestInfo.ItemGrade, ((MainStatType)newCrestInfo.StatType).ToString(), ((CrestItemType)newCrestInfo.CrestItemType).ToString(), ((CrestFormType)newCrestInfo.CrestFormType).ToString()));
        }

        /// <summary>
        /// One ingredient slot: the crest icon, the frame sprite, the name label and the label's
        /// placeholder localization key.
        /// </summary>
        [Serializable]
        public class IngredientObj
        {
            public UITexture icon;
            public UISprite frame;
            public HHUILabel label;
            public string LocalizedTextKey;
        }
    }
}
