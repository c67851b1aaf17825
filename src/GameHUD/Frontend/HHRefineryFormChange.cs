/*
 * Drives a refinery panel that changes a crest's form in numbered slots. The player stages a crest
 * and a shape-change item, starts a timed job on the server, can cancel it while it runs, and
 * collects the result when it finishes. Slot jobs come from NetworkPlayer.FormChangeProgressInfo
 * and are cached by their 1-based slot number, and the selected slot's cached entry decides
 * whether the panel shows the Waiting, Working or Complete layout. SetSlotObject is the shared
 * refresh path: it runs after selection changes, tab switches, server responses, timer expiry and
 * on a 60-second coroutine tick, while Update counts the working slot's remaining time down every
 * frame. Each of the three HTTP requests sets a flag that blocks further requests until its
 * response handler runs.
 */
namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using static CYRATIA.Unity.Client.HHProtocol;
    using Telnolor.Core;
    using Telnolor.Helper;
    using Telnolor.HiddenHeart.Archetype;
    using Telnolor.HiddenHeart.Common;
    using Telnolor.HiddenHeart.CustomUI;
    using Telnolor.HiddenHeart.Networks;
    using Newtonsoft.Json;

    public class HHRefineryFormChange : HHFrontendBase
    {
        #region Inner class and enum
        /// <summary>
        /// Widgets for one ingredient cell. ItemObjects[0] shows the crest and ItemObjects[1] shows
        /// the shape-change item.
        /// </summary>
        [Serializable]
        public class ItemObject
        {
            public UITexture Icon;
            public UISprite Frame;

            public Transform GradeRoot;
        }


        /// <summary>
        /// One slot tab. A LockIcon that is active means the slot is locked, and while it is locked
        /// the toggle is off and cannot be clicked.
        /// </summary>
        [Serializable]
        public class SlotTap
        {
            public UIToggle TapToggle;
            public GameObject LockIcon;
            public GameObject StateIcon;
            public UISprite sprStateIcon;

            /// <summary>
            /// The setter is ignored while the tab is locked, so callers cannot select a locked
            /// slot through this property.
            /// </summary>
            public bool value
            {
                get
                {
                    return this.TapToggle.value;
                }
                set
                {
                    if(!this.isLock)
                        this.TapToggle.value = value;
                }
            }

            /// <summary>
            /// A tab without a LockIcon always reads as unlocked. Locking turns the toggle off and
            /// disables it. Unlocking turns the toggle on and enables it, so setting isLock to
            /// false also selects the tab.
            /// </summary>
            public bool isLock
            {
                get
                {
                    return this.LockIcon == null ? false : this.LockIcon.activeSelf;
                }

                set
                {
                    if(this.LockIcon != null)
                        this.LockIcon.SetActive(value);
                    this.TapToggle.value = !value;
                    this.TapToggle.enabled = !value;

                }
            }
        }

        /// <summary>
        /// Local copy of one server slot job. It adds the shape-change item code, looked up from
        /// the inventory, and parsed start and end times.
        /// </summary>
        public class CrestFormChangeSlotInfo
        {
            public int SlotIdx;
            public HHCrestItemInfo OwnedCrestItemInfo;
            public long OwnedConsumableItemInfoIdx;
            public string FormChangeItemCode;
            public DateTime StartTime;
            public DateTime EndTime;

            public CrestFormChangeSlotInfo()
            {
            }

            /// <summary>
            /// Converts the protocol record. FormChangeItemCode stays null when no inventory item
            /// has OwnedConsumableItemInfoIdx, and SetIngredient_Etc then shows an empty cell.
            /// </summary>
            public CrestFormChangeSlotInfo(CYRATIA.Unity.Client.HHProtocol.CrestFormChangeSlotInfo info)
            {
                this.SlotIdx = info.SlotIdx;
                this.OwnedCrestItemInfo = new HHCrestItemInfo(info.OwnedCrestItemInfo);
                this.OwnedConsumableItemInfoIdx = info.OwnedConsumableItemInfoIdx;

                // Linear scan of the inventory; the first item with the matching owned index
                // supplies the code.
                var items = NxSingleton<HHNetworkPlayer>.instance.OwnedInventoryItems;
                for(int idx = 0, max = items.Count; idx < max; ++idx)
                {
                    if(items[idx].OwnedItemInfoIdx == this.OwnedConsumableItemInfoIdx)
                    {
                        this.FormChangeItemCode = items[idx].ItemCode;
                        break;
                    }
                }

                // A string that fails to parse leaves DateTime.MinValue. An unparsable EndTime
                // therefore reads as already past, and State reports Complete.
                DateTime.TryParse(info.EndTime, out this.EndTime);
                DateTime.TryParse(info.StartTime, out this.StartTime);
            }

            /// <summary>
            /// Total job length in seconds. For example, a 10:00:00 start and a 10:10:00 end give
            /// 600.
            /// </summary>
            public float ChangeTime
            {
                get
                {
                    return (float)(this.EndTime - this.StartTime).TotalSeconds;
                }
            }

            /// <summary>
            /// Seconds left until EndTime, measured against the UTC clock. A completed slot reports
            /// 0 rather than a negative number.
            /// </summary>
            public float RemainTime
            {
                get
                {
                    if(this.State == eSlotState.Complete)
                        return 0;
                    return (float)(this.EndTime - DateTime.UtcNow).TotalSeconds;
                }
            }

            /// <summary>
            /// Never returns Waiting. A slot is Complete once EndTime lies before the current UTC
            /// time, or when start and end are equal; otherwise it is Working.
            /// </summary>
            public eSlotState State
            {
                get
                {
                    if(this.EndTime < DateTime.UtcNow || this.ChangeTime == 0)
                        return eSlotState.Complete;
                    return eSlotState.Working;
                }
            }
        }

        /// <summary>
        /// Waiting is the state of a slot with no job. It only comes from SelectSlotState when no
        /// slot entry is selected.
        /// </summary>
        public enum eSlotState
        {
            Waiting,
            Working,
            Complete
        }
        #endregion

        #region Public variables
        /// <summary>
        /// Index 0 is the crest cell and index 1 is the shape-change item cell. The SetIngredient
        /// methods assume both exist.
        /// </summary>
        public ItemObject[] ItemObjects;
        public HHUILabel lblInfo;


        public UIWidget Price;
        public HHUILabel lblPrice;
        public HHUILabel lblTime;
        public UIProgressBar Progress;

        public UIButton btnChangeForm;
        public HHUILabel lblChangeForm;


        /// <summary>
        /// Array index i is the tab for slot number i + 1, the key used in
        /// CrestFormChangeSlotInfos.
        /// </summary>
        public SlotTap[] SlotTaps;

        /// <summary>
        /// Tint for the tab state icon while a job runs. CompleteSlotColor is the tint once the job
        /// has finished.
        /// </summary>
        public Color WorkingSlotColor = Color.green;
        public Color CompleteSlotColor = Color.red;

        /// <summary>
        /// Scene callbacks. The Clear delegates hand a staged item back when it leaves a cell.
        /// RemoveCrestItem and UsedShapeChangeItem report what a started job consumed, and
        /// NewCrestInfo passes on the crest that was received.
        /// </summary>
        public HHRefineryScene.VoidDelegateCrestInfo ClearCrestInfo;
        public HHRefineryScene.VoidDelegatePlayEtcItemInfo ClearShapeChangeItemInfo;
        public HHRefineryScene.VoidDelegateCrestInfo NewCrestInfo;
        public HHRefineryScene.VoidDelegateCrestInfo RemoveCrestItem;
        public HHRefineryScene.VoidDelegatePlayEtcItemInfoInt UsedShapeChangeItem;

        #endregion

        #region Private variables
        /// <summary>
        /// Selected slot number, 1-based, matching the dictionary keys and the protocol's SlotIdx.
        /// </summary>
        private int SlotIdx = 1;
        /// <summary>
        /// Number of slots unlocked without extra items. Start overwrites this fallback with the
        /// FormChangeDefaultSlotCount fixed data when that data exists.
        /// </summary>
        private int DefaultSlotCount = 2;

        /// <summary>
        /// Slot jobs keyed by slot number. Slots without a job have no entry.
        /// </summary>
        private Dictionary<int, CrestFormChangeSlotInfo> CrestFormChangeSlotInfos = new Dictionary<int, CrestFormChangeSlotInfo>();

        /// <summary>
        /// Seconds between coroutine refreshes, and also the divisor that turns remaining seconds
        /// into the minute count shown in lblTime.
        /// </summary>
        private const float TimeUpdateDuration = 60;

        private CrestFormChangeSlotInfo SelectSlotInfo;
        /// <summary>
        /// Waiting when no job exists in the selected slot; otherwise the job's own Working or
        /// Complete state.
        /// </summary>
        private eSlotState SelectSlotState
        {
            get { return (eSlotState)(this.SelectSlotInfo ==null ? eSlotState.Waiting : this.SelectSlotInfo.State); }
        }

        /// <summary>
        /// Crest and shape-change item the player has staged for the selected empty slot. Both are
        /// cleared when the slot or the panel changes.
        /// </summary>
        private HHCrestItemInfo CrestItemInfo;
        private OwnedShapeChangeItem ShapeChangeItemInfo;

        /// <summary>
        /// Count of the inventory item with code PID3001. Each unit adds one unlocked slot in
        /// InitSlotTap.
        /// </summary>
        private int AdditionalSlotItemCount;

        private const string DefaultItemFrame = "ItemSlot";
        /// <summary>
        /// Format for the crest frame sprite. Grade 3 gives "CrestFrame03".
        /// </summary>
        private const string CrestItemFrame = "CrestFrame{0:00}";

        /// <summary>
        /// Lazily cached localized string. A failed lookup leaves the field null, so the next read
        /// tries the lookup again. The other LocalText properties below work the same way.
        /// </summary>
        private string _LocalText_RemainTime0;
        private string LocalText_RemainTime0
        {
            get
            {
                if(this._LocalText_RemainTime0 == null)
                {
                    var archetype = ArchetypeDataMgr.GetLocalizedText("FORM_CHANGE_REMAIN_TIME_0");
                    if(archetype != null)
                        this._LocalText_RemainTime0 = archetype.TextValue;
                }
                return this._LocalText_RemainTime0;
            }
        }

        private string _LocalText_RemainTime1;
        private string LocalText_RemainTime1
        {
            get
            {
                if(this._LocalText_RemainTime1 == null)
                {
                    var archetype = ArchetypeDataMgr.GetLocalizedText("FORM_CHANGE_REMAIN_TIME_1");
                    if(archetype != null)
                        this._LocalText_RemainTime1 = archetype.TextValue;
                }
                return this._LocalText_RemainTime1;
            }
        }

        private string _LocalText_RemainTime2;
        private string LocalText_RemainTime2
        {
            get
            {
                if(this._LocalText_RemainTime2 == null)
                {
                    var archetype = ArchetypeDataMgr.GetLocalizedText("FORM_CHANGE_REMAIN_TIME_2");
                    if(archetype != null)
                        this._LocalText_RemainTime2 = archetype.TextValue;
                }
                return this._LocalText_RemainTime2;
            }
        }

        private string _LocalText_RemainTime3;
        private string LocalText_RemainTime3
        {
            get
            {
                if(this._LocalText_RemainTime3 == null)
                {
                    var archetype = ArchetypeDataMgr.GetLocalizedText("FORM_CHANGE_REMAIN_TIME_3");
                    if(archetype != null)
                        this._LocalText_RemainTime3 = archetype.TextValue;
                }
                return this._LocalText_RemainTime3;
            }
        }

        private string _LocalText_Working;
        private string LocalText_Working
        {
            get
            {
                if(this._LocalText_Working == null)
                {
                    var archetype = ArchetypeDataMgr.GetLocalizedText("FORM_CHANGE_WORKING");
                    if(archetype != null)
                        this._LocalText_Working = archetype.TextValue;
                }
                return this._LocalText_Working;
            }
        }

        /// <summary>
        /// Countdown state for the selected working slot. Update_WorkingSlot lowers
        /// SelectSlotRemainTime each frame, and SelectSlotOldTime holds the last whole second drawn
        /// so the label is only reformatted once per second.
        /// </summary>
        private float SelectSlotChangeTime;
        private float SelectSlotRemainTime;
        private int SelectSlotOldTime;

        #endregion

        #region UI variables
        public TweenAlpha taSlotTooltip;

        /// <summary>
        /// Showing the panel resets it to slot 1 and refreshes it. Hiding it hands back the staged
        /// items. The GameObject is toggled first, so Active runs on an active object.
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

                if(value == true)
                {
                    this.Active();
                }
                else
                {
                    this.Deactive();
                }
            }
        }
        #endregion

        #region Unity methods
        /// <summary>
        /// The slot count and the extra-slot item count must be read before InitSlotTap, which uses
        /// both. The slot cache must also be filled first so that the tab state icons reflect
        /// existing jobs.
        /// </summary>
        private void Start()
        {
            cgt_GameFixedData DefaultSlotCountArch = ArchetypeDataMgr.GetGameFixedData("FormChangeDefaultSlotCount");
            if(DefaultSlotCountArch != null)
            {
                this.DefaultSlotCount = DefaultSlotCountArch.IntValue;
            }

            // If the inventory held several entries with this code, the last one's count would
            // win, because the loop does not break.
            for(int idx = 0, max = NetworkPlayer.OwnedInventoryItems.Count; idx < max; ++idx)
            {
                if(string.Equals(NetworkPlayer.OwnedInventoryItems[idx].ItemCode, "PID3001") == true)
                {
                    this.AdditionalSlotItemCount = NetworkPlayer.OwnedInventoryItems[idx].Count;
                }
            }

            this.SetFormChangeSlotInfo();
            this.InitSlotTap();
            this.UpdateSetSlotObjectCoroutine = this.StartCoroutine(this.UpdateSetSlotObject());
        }

        private Coroutine UpdateSetSlotObjectCoroutine { get; set; }
        /// <summary>
        /// Every TimeUpdateDuration seconds, re-reads the selected slot and redraws. Redrawing a
        /// working slot re-seeds the countdown from the wall clock, which corrects drift from
        /// summing frame times.
        /// </summary>
        private IEnumerator UpdateSetSlotObject()
        {
            while(true)
            {
                yield return new WaitForSeconds(HHRefineryFormChange.TimeUpdateDuration);
                if(CrestFormChangeSlotInfos.TryGetValue(this.SlotIdx, out this.SelectSlotInfo) == false)
                    this.SelectSlotInfo = null;
                this.SetSlotObject();
            }
        }

        /// <summary>
        /// Stops the refresh coroutine so that it does not keep running against this component.
        /// </summary>
        private void OnDestroy()
        {
            if(this.UpdateSetSlotObjectCoroutine != null)
            {
                this.StopCoroutine(this.UpdateSetSlotObjectCoroutine);
                this.UpdateSetSlotObjectCoroutine = null;
            }
        }

        private void Update()
        {
            this.Update_WorkingSlot();
        }

        #endregion

        /// <summary>
        /// Selects tab 1 whenever the panel opens. instantTween is switched on around the toggle
        /// change so both the old and new tab jump to their end state without animating, then
        /// switched back off.
        /// </summary>
        private void Active()
        {

            // oldIndex is the array index of the previously selected tab. For example, SlotIdx 3
            // gives SlotTaps[2].
            if (this.SlotIdx != 1)
            {
                var oldIndex = this.SlotIdx - 1;
                this.SlotIdx = 1;

                this.SlotTaps[oldIndex].TapToggle.instantTween = true;
                this.SlotTaps[0].TapToggle.instantTween = true;
                this.SlotTaps[0].value = true;
                this.SlotTaps[0].TapToggle.instantTween = false;
                this.SlotTaps[oldIndex].TapToggle.instantTween = false;
            }

            if (CrestFormChangeSlotInfos.TryGetValue(this.SlotIdx, out this.SelectSlotInfo) == false)
                this.SelectSlotInfo = null;

            // SelectSlotInfo is set before this call because the cache may not be rebuilt, and
            // that leaves SelectSlotInfo untouched.
            this.SetFormChangeSlotInfo();
            this.SetSlotObject();
        }

        /// <summary>
        /// Returns the staged crest and item to the scene through the Clear delegates before
        /// forgetting them, so they do not stay marked as used while the panel is hidden.
        /// </summary>
        private void Deactive()
        {
            if(this.CrestItemInfo != null && this.ClearCrestInfo != null)
            {
                this.ClearCrestInfo(this.CrestItemInfo);
            }
            this.CrestItemInfo = null;

            if(this.ShapeChangeItemInfo != null && this.ClearShapeChangeItemInfo != null)
                this.ClearShapeChangeItemInfo(this.ShapeChangeItemInfo);

            this.ShapeChangeItemInfo = null;
        }


        /// <summary>
        /// The cache is rebuilt only when the player's job count differs from the cached count; a
        /// list of the same length leaves the cache as it is. Dictionary.Add throws if two jobs
        /// share a SlotIdx.
        /// </summary>
        private void SetFormChangeSlotInfo()
        {
            var formChanges = NetworkPlayer.FormChangeProgressInfo;
            if(formChanges == null || formChanges.Count == this.CrestFormChangeSlotInfos.Count)
                return;

            this.CrestFormChangeSlotInfos.Clear();
            for(int idx = 0, max = formChanges.Count; idx < max; ++idx)
            {
                this.CrestFormChangeSlotInfos.Add(formChanges[idx].SlotIdx, new CrestFormChangeSlotInfo(formChanges[idx]));
            }
            if(CrestFormChangeSlotInfos.TryGetValue(this.SlotIdx, out this.SelectSlotInfo) == false)
                this.SelectSlotInfo = null;
        }

        /// <summary>
        /// Sets the lock and state icon of every tab. freeSlot starts as the default plus
        /// extra-slot count and rises by one for each running job above the default slots, so an
        /// occupied slot stays reachable. For example, with 2 default slots, no extra items and a
        /// job in slot 3, freeSlot becomes 3: index 2 is unlocked and index 3 is locked.
        /// </summary>
        private void InitSlotTap()
        {
            int idx = 0;
            var len = this.SlotTaps.Length;
            var freeSlot = this.DefaultSlotCount + this.AdditionalSlotItemCount;
            for(; idx < len; ++idx)
            {
                CrestFormChangeSlotInfo info = null;
                if(CrestFormChangeSlotInfos.TryGetValue(idx + 1, out info))
                {
                    this.SlotTaps[idx].StateIcon.SetActive(true);
                    this.SlotTaps[idx].sprStateIcon.color = (info.State == eSlotState.Complete ? this.CompleteSlotColor : this.WorkingSlotColor);

                    if(this.DefaultSlotCount <= idx)
                        ++freeSlot;
                }
                else
                {
                    this.SlotTaps[idx].StateIcon.SetActive(false);
                }

                // Tabs without a LockIcon are never locked here. A tab at index idx is unlocked
                // when freeSlot exceeds idx.
                if(this.SlotTaps[idx].LockIcon != null)
                {
                    if(freeSlot > idx)
                        this.SlotTaps[idx].isLock = false;
                    else
                        this.SlotTaps[idx].isLock = true;
                }
            }
        }

        /// <summary>
        /// Refreshes only the tab state icons. Lock states are set once in InitSlotTap.
        /// </summary>
        private void SetSlotTap()
        {
            for(int idx = 0, max = this.SlotTaps.Length; idx < max; ++idx)
            {
                CrestFormChangeSlotInfo info = null;
                if(CrestFormChangeSlotInfos.TryGetValue(idx + 1, out info) == true)
                {
                    this.SlotTaps[idx].StateIcon.SetActive(true);
                    this.SlotTaps[idx].sprStateIcon.color = (info.State == eSlotState.Complete ? this.CompleteSlotColor : this.WorkingSlotColor);
                }
                else
                {
                    this.SlotTaps[idx].StateIcon.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Order: tab icons first, then the ingredient cells for the selected slot, then the layout
        /// for the slot's state.
        /// </summary>
        private void SetSlotObject()
        {
            this.SetSlotTap();

            this.SetIngredient();

            if(this.SelectSlotState == eSlotState.Waiting)
            {
                this.SetSlotObject_Waiting();
            }
            else if(this.SelectSlotState == eSlotState.Working)
            {
                this.SetSlotObject_Working();
            }
            else if(this.SelectSlotState == eSlotState.Complete)
            {
                this.SetSlotObject_Complete();
            }
        }


        /// <summary>
        /// Empty slot. The price and time rows appear only once both ingredients are staged; the
        /// info text then names which ingredient is still missing.
        /// </summary>
        private void SetSlotObject_Waiting()
        {
            this.Price.gameObject.SetActive(true);
            this.lblPrice.gameObject.SetActive(true);
            this.lblTime.gameObject.SetActive(true);
            this.Progress.gameObject.SetActive(false);

            this.lblChangeForm.SetLocalizedText("FORM_CHANGE_START");

            this.lblTime.text = string.Empty;
            this.lblPrice.text = "0";
            if(this.CrestItemInfo != null && this.ShapeChangeItemInfo != null)
            {
                this.lblInfo.SetLocalizedText("FORM_CHANGE_WAITING_2");
                this.lblPrice.gameObject.SetActive(true);
                this.Price.gameObject.SetActive(true);
                // The form-change table is looked up by crest grade and shape-change item code.
                // When no row matches, time stays empty and price stays "0".
                var itemInfo = ArchetypeDataMgr.GetCrestFormChangeInfo(this.CrestItemInfo.ItemGrade, this.ShapeChangeItemInfo.ItemCode);
                if(itemInfo != null)
                {
                    if(itemInfo.ShortenTime == 0)
                    {
                        this.lblTime.text = this.LocalText_RemainTime0;
                    }
                    else
                    {
                        this.lblTime.text = string.Format(this.LocalText_RemainTime1, itemInfo.ShortenTime);
                    }
                    // A Charge of 12500 is shown as "12,500". The price widgets are re-laid out
                    // afterwards because the label width changes.
                    this.lblPrice.text = itemInfo.Charge.ToString("#,##0");

                    HHGameHUDHelper.SortingWidgetsLocation(this.Price, this.lblPrice);
                }
            }
            else
            {
                if(this.CrestItemInfo != null)
                {
                    this.lblInfo.SetLocalizedText("FORM_CHANGE_WAITING_1");
                }
                else
                {
                    this.lblInfo.SetLocalizedText("FORM_CHANGE_WAITING");
                }

                this.lblPrice.gameObject.SetActive(false);
                this.Price.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Running slot. Requires SelectSlotInfo to be set, which SelectSlotState guarantees
        /// because Working only comes from an existing entry.
        /// </summary>
        private void SetSlotObject_Working()
        {
            this.Price.gameObject.SetActive(false);
            this.lblPrice.gameObject.SetActive(false);
            this.lblTime.gameObject.SetActive(true);
            this.Progress.gameObject.SetActive(true);

            this.lblInfo.text = string.Format(this.LocalText_Working, HHGameHUDHelper.GetCrestFormName(this.SelectSlotInfo.OwnedCrestItemInfo));
            this.lblChangeForm.SetLocalizedText("FORM_CHANGE_CANCEL");
            // The 2 added seconds keep the progress denominator above the job length. For example,
            // a 600 s job with 300 s left gives (602 - 300) / 602 ≈ 0.50.
            this.SelectSlotChangeTime = this.SelectSlotInfo.ChangeTime + 2;
            this.SelectSlotRemainTime = this.SelectSlotInfo.RemainTime;

            // Converts seconds to minutes by adding 45 and truncating. 100 s gives 145 / 60 = 2,
            // and 14 s gives 59 / 60 = 0, which shows the RemainTime3 text instead of a minute
            // count.
            var remainTime = (int)((this.SelectSlotRemainTime + ((HHRefineryFormChange.TimeUpdateDuration / 2) + 15)) / HHRefineryFormChange.TimeUpdateDuration);
            if(remainTime < 1)
            {
                this.lblTime.text = this.LocalText_RemainTime3;
            }
            else
            {
                this.lblTime.text = string.Format(this.LocalText_RemainTime2, remainTime);
            }
            this.Progress.value = (this.SelectSlotChangeTime - this.SelectSlotRemainTime) / this.SelectSlotChangeTime;
        }

        /// <summary>
        /// Per-frame countdown. It does nothing when no slot is selected or when the countdown is
        /// at zero, which OnChanged_SlotTap and expiry both set.
        /// </summary>
        private void Update_WorkingSlot()
        {
            if(this.SelectSlotInfo == null || this.SelectSlotRemainTime == 0f || this.SelectSlotRemainTime == 0)
                return;

            this.SelectSlotRemainTime -= Time.deltaTime;
            this.Progress.value = (this.SelectSlotChangeTime - this.SelectSlotRemainTime) / this.SelectSlotChangeTime;
            // Casting to int truncates, so the label is rebuilt once per whole second instead of
            // every frame. It uses the same minute rounding as SetSlotObject_Working.
            if(this.SelectSlotOldTime != (int)this.SelectSlotRemainTime)
            {
                this.SelectSlotOldTime = (int)this.SelectSlotRemainTime;
                var remainTime = (int)((this.SelectSlotRemainTime + ((HHRefineryFormChange.TimeUpdateDuration / 2) + 15)) / HHRefineryFormChange.TimeUpdateDuration);
                if(remainTime < 1)
                {
                    this.lblTime.text = this.LocalText_RemainTime3;
                }
                else
                {
                    this.lblTime.text = string.Format(this.LocalText_RemainTime2, remainTime);
                }
            }

            // Once the countdown passes zero it is zeroed so this method stops, and a full redraw
            // lets the slot's own state, read from the wall clock, pick the Complete layout.
            if(this.SelectSlotRemainTime < 0)
            {
                this.SelectSlotChangeTime = 0;
                this.SelectSlotRemainTime = 0;
                this.SetSlotObject();
            }
        }

        /// <summary>
        /// Finished slot: the bar is full, and the button reads as pick-up.
        /// </summary>
        private void SetSlotObject_Complete()
        {
            this.Price.gameObject.SetActive(false);
            this.lblPrice.gameObject.SetActive(false);
            this.lblTime.gameObject.SetActive(false);
            this.Progress.gameObject.SetActive(true);

            this.lblInfo.SetLocalizedText("FORM_CHANGE_COMPLETE");
            this.lblChangeForm.SetLocalizedText("FORM_CHANGE_PICK_UP");
            this.Progress.value = 1;
        }

        /// <summary>
        /// A slot with a job shows the job's own crest and item. An empty slot shows whatever the
        /// player has staged, or empty cells.
        /// </summary>
        private void SetIngredient()
        {
            if(this.SelectSlotInfo != null)
            {
                this.SetIngredient_Crest(this.SelectSlotInfo.OwnedCrestItemInfo.ItemCode);
                this.SetIngredient_Etc(this.SelectSlotInfo.FormChangeItemCode);
            }
            else
            {
                this.SetIngredient_Crest(this.CrestItemInfo == null ? string.Empty : this.CrestItemInfo.ItemCode);
                this.SetIngredient_Etc(this.ShapeChangeItemInfo == null ? string.Empty : this.ShapeChangeItemInfo.ItemCode);
            }
        }

        /// <summary>
        /// An empty or null code resets the crest cell to the plain frame, no icon and grade 0.
        /// Otherwise the frame sprite and grade icon both come from the grade encoded in the item
        /// code.
        /// </summary>
        private void SetIngredient_Crest(string ItemCode)
        {
            if(string.IsNullOrEmpty(ItemCode) == true)
            {
                this.ItemObjects[0].Frame.spriteName = DefaultItemFrame;
                this.ItemObjects[0].Icon.mainTexture = null;
                HHGameHUDHelper.SetGradeIcon(this.ItemObjects[0].GradeRoot, 0);
            }
            else
            {
                var grade = HHHelper.ItemCodeToGrade(ItemCode);
                this.ItemObjects[0].Frame.spriteName = string.Format(CrestItemFrame, grade);
                NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(ItemCode, ref this.ItemObjects[0].Icon);
                HHGameHUDHelper.SetGradeIcon(this.ItemObjects[0].GradeRoot, grade);
            }
        }

        /// <summary>
        /// The grade for the item cell comes from the persistent item table, and falls back to 0
        /// when the code has no entry.
        /// </summary>
        private void SetIngredient_Etc(string ItemCode)
        {
            if(string.IsNullOrEmpty(ItemCode))
            {
                this.ItemObjects[1].Icon.mainTexture = null;
                HHGameHUDHelper.SetGradeIcon(this.ItemObjects[1].GradeRoot, 0);
            }
            else
            {
                var arch = ArchetypeDataMgr.GetPlayPersistentItemInfo(ItemCode);
                NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(ItemCode, ref this.ItemObjects[1].Icon);
                HHGameHUDHelper.SetGradeIcon(this.ItemObjects[1].GradeRoot, arch != null ? arch.ItemGrade : 0);
            }
        }

        /// <summary>
        /// Stages a crest for an empty slot and returns false if the selected slot already has a
        /// job. The previous crest is handed back first. Inserting the crest that is already staged
        /// un-stages it instead.
        /// </summary>
        public bool InsertCrest(HHCrestItemInfo InsertCrestInfo)
        {
            if(this.SelectSlotState != eSlotState.Waiting)
                return false;

            if(this.CrestItemInfo != null || this.ClearCrestInfo != null)
            {
                this.ClearCrestInfo(this.CrestItemInfo);
            }

            if(this.CrestItemInfo == InsertCrestInfo)
                this.CrestItemInfo = null;
            else
                this.CrestItemInfo = InsertCrestInfo;

            this.SetIngredient_Crest(this.CrestItemInfo == null ? string.Empty : this.CrestItemInfo.ItemCode);
            this.SetSlotObject();
            return true;
        }

        /// <summary>
        /// Same toggle behaviour as InsertCrest, for the shape-change item.
        /// </summary>
        public bool InsertEtcItem(OwnedShapeChangeItem InsertEtcItemInfo)
        {
            if(this.SelectSlotState != eSlotState.Waiting)
                return false;
            if(this.ShapeChangeItemInfo != null || this.ClearShapeChangeItemInfo != null)
                this.ClearShapeChangeItemInfo(this.ShapeChangeItemInfo);

            if(this.ShapeChangeItemInfo == InsertEtcItemInfo)
                this.ShapeChangeItemInfo = null;
            else
                this.ShapeChangeItemInfo = InsertEtcItemInfo;

            this.SetIngredient_Etc(this.ShapeChangeItemInfo == null ? string.Empty : this.ShapeChangeItemInfo.ItemCode);
            this.SetSlotObject();
            return true;

        }

        /// <summary>
        /// Tapping the crest cell clears both ingredients, because the item's applicability appears
        /// to depend on the crest grade. It does nothing unless a crest is staged in an empty slot.
        /// </summary>
        public void OnClickedIngredient_Crest()
        {
            if(this.CrestItemInfo == null || this.SelectSlotState != eSlotState.Waiting) return;

            if(this.CrestItemInfo != null || this.ClearCrestInfo != null)
            {
                this.ClearCrestInfo(this.CrestItemInfo);
            }

            this.CrestItemInfo = null;

            if(this.ShapeChangeItemInfo != null || this.ClearShapeChangeItemInfo != null)
                this.ClearShapeChangeItemInfo(this.ShapeChangeItemInfo);

            this.ShapeChangeItemInfo = null;

            this.SetSlotObject();
        }

        /// <summary>
        /// Tapping the item cell clears only the item and keeps the staged crest.
        /// </summary>
        public void OnClickedIngredient_EtcItem()
        {
            if(this.ShapeChangeItemInfo == null || this.SelectSlotState != eSlotState.Waiting) return;
            if(this.ShapeChangeItemInfo != null || this.ClearShapeChangeItemInfo != null)
                this.ClearShapeChangeItemInfo(this.ShapeChangeItemInfo);

            this.ShapeChangeItemInfo = null;

            this.SetSlotObject();
        }

        /// <summary>
        /// The single action button dispatches on the selected slot's state: start, cancel or
        /// collect.
        /// </summary>
        public void OnClicked_ChangeForm()
        {
            if(this.SelectSlotState == eSlotState.Waiting)
            {
                this.WorkStart();
            }
            else if(this.SelectSlotState == eSlotState.Working)
            {
                this.WorkCancel();
            }
            else if(this.SelectSlotState == eSlotState.Complete)
            {
                this.ItemPickUp();
            }
        }

        /// <summary>
        /// Only sends the start request when both ingredients are staged. Otherwise it shows a
        /// popup matched to which ingredients are missing.
        /// </summary>
        private void WorkStart()
        {
            if(this.CrestItemInfo == null && this.ShapeChangeItemInfo == null)
            {
                var msg = this.HudCtrl.NewMessageBox();
                if(msg != null)
                    msg.InitLocalizedText("FORM_CHANGE_SELECT_INGREDIENT", HHPopupMessage.eMessageButton.OK);
            }
            else if(this.CrestItemInfo == null)
            {
                var msg = this.HudCtrl.NewMessageBox();
                if(msg != null)
                    msg.InitLocalizedText("SELECT_INGREDIENT_ITEM", HHPopupMessage.eMessageButton.OK);
            }
            else if(this.ShapeChangeItemInfo == null)
            {
                var msg = this.HudCtrl.NewMessageBox();
                if(msg != null)
                    msg.InitLocalizedText("SELECT_INGREDIENT_CREST", HHPopupMessage.eMessageButton.OK);
            }
            else
            {
                this.RequestStart();
            }
        }

        /// <summary>
        /// Asks for confirmation. OK runs the cancel request before closing the popup, and Cancel
        /// only closes it.
        /// </summary>
        private void WorkCancel()
        {
            var msg = this.HudCtrl.NewMessageBox();
            if(msg != null)
            {
                msg.InitLocalizedText("CREST_FORM_CHANGE_CANCEL_MSG", HHPopupMessage.eMessageButton.OK_CANCEL);
                msg.AddDelegate(HHPopupMessage.eButtonType.Cancel, msg.onClickedPopupClose);
                msg.AddDelegate(HHPopupMessage.eButtonType.OK, this.OnClickedWorkCancel);
                msg.AddDelegate(HHPopupMessage.eButtonType.OK, msg.onClickedPopupClose);
            }


        }

        private void OnClickedWorkCancel()
        {
            this.RequestCancel();
        }

        private void ItemPickUp()
        {
            this.RequestReceipt();
        }

        /// <summary>
        /// The toggle's name is converted to the slot number that keys CrestFormChangeSlotInfos.
        /// Reselecting the current slot is ignored. Switching slots zeroes the countdown, so Update
        /// stops until SetSlotObject_Working re-seeds it, and it returns both staged items.
        /// </summary>
        public void OnChanged_SlotTap(UIToggle tgl)
        {
            var tapIndex = tgl.name.ToIntegerEx();
            if(tapIndex == this.SlotIdx)
                return;

            this.SelectSlotChangeTime = 0;
            this.SelectSlotRemainTime = 0;

            this.SlotIdx = tapIndex;
            if(CrestFormChangeSlotInfos.TryGetValue(this.SlotIdx, out this.SelectSlotInfo) == false)
                this.SelectSlotInfo = null;

            if(this.ClearCrestInfo != null)
                this.ClearCrestInfo(this.CrestItemInfo);

            this.CrestItemInfo = null;
            if(this.ClearShapeChangeItemInfo != null)
                this.ClearShapeChangeItemInfo(this.ShapeChangeItemInfo);
            this.ShapeChangeItemInfo = null;

            this.SetSlotObject();
        }

        public void OnClicked_LockSlot()
        {
            this.OpenTooltip();
        }

        /// <summary>
        /// If the fade is already playing, the call is ignored. Otherwise the fade restarts from
        /// fully transparent.
        /// </summary>
        private void OpenTooltip()
        {
            if(this.taSlotTooltip.enabled == true) return;

            this.taSlotTooltip.tweenFactor = 0.0f;
            this.taSlotTooltip.PlayForward();
        }



        /// <summary>
        /// Http 관련
        /// </summary>

        #region Http Client
        private bool isRequest = false;
        /// <summary>
        /// isRequest allows only one request in flight. The response handler is subscribed before
        /// the request is sent so that the reply reaches it.
        /// </summary>
        private void RequestStart()
        {
            if(this.isRequest == true)
                return;
            this.isRequest = true;

            HttpClient.ResponseDelegate += this.StartFormChangeOwnedCrestItemDelegate;
            HttpClient.ReqStartFormChangeOwnedCrestItem(this.SlotIdx, this.CrestItemInfo.OwnedCrestItemInfoIdx, this.ShapeChangeItemInfo.OwnedItemInfoIdx);
        }

        /// <summary>
        /// isRequest is cleared before the error check, so a failed response also allows a new
        /// request. On success, player info and wealth display are updated from the reply.
        /// </summary>
        private void StartFormChangeOwnedCrestItemDelegate(StringBuilder IncomingData)
        {
            this.isRequest = false;
            var result = JsonConvert.DeserializeObject<StartFormChangeOwnedCrestItemResponse>(IncomingData.ToString());
            if(this.HudCtrl.HttpResponseErrorCheck(result) == false)
                return;

            NetworkPlayer.PlayerInfo = result.PlayerInfo;
            HHWealthInfo.instance.SetWealthInfo();

            if(result.FormChangeCompletionInfo != null)
            {
                // The new job is added to both the player's list and the local cache, then
                // selected so that the redraw shows the Working layout. Dictionary.Add throws if
                // this slot number is already cached.
                NetworkPlayer.FormChangeProgressInfo.Add(result.FormChangeCompletionInfo);
                this.SelectSlotInfo = new CrestFormChangeSlotInfo(result.FormChangeCompletionInfo);
                this.CrestFormChangeSlotInfos.Add(this.SlotIdx, this.SelectSlotInfo);
                this.SetSlotObject();

                var msg = this.HudCtrl.NewMessageBox();
                if(msg != null)
                    msg.InitLocalizedText("CREST_FORM_CHANGE_START_MSG", HHPopupMessage.eMessageButton.OK);

                // The scene is told the crest and item were consumed. The item count comes from
                // the same form-change table row that priced the job; without a row, no count is
                // reported.
                if(this.RemoveCrestItem != null)
                    this.RemoveCrestItem(this.CrestItemInfo);

                var changeType = ArchetypeDataMgr.GetCrestFormChangeInfo(this.CrestItemInfo.ItemGrade, this.ShapeChangeItemInfo.ItemCode);
                if(this.UsedShapeChangeItem != null && changeType != null)
                    this.UsedShapeChangeItem(this.ShapeChangeItemInfo, changeType.EID_Count);

                if(Singleton<HHPlayerSetting>.instance.AlertSetting_CrestFormChange == true)
                {
                    HHLocalNotification.Receive_CrestFormChangeComplete();
                }
            }


        }

        /// <summary>
        /// Uses the selected job's crest index, so a slot entry must be selected; the Working state
        /// ensures one is.
        /// </summary>
        private void RequestCancel()
        {
            if(this.isRequest == true)
                return;

            this.isRequest = true;
            HttpClient.ResponseDelegate += this.CancelFormChangeOwnedCrestItemDelegate;
            HttpClient.ReqCancelFormChangeOwnedCrestItem(this.SelectSlotInfo.OwnedCrestItemInfo.OwnedCrestItemInfoIdx);
        }

        private void CancelFormChangeOwnedCrestItemDelegate(StringBuilder IncomingData)
        {
            this.isRequest = false;
            var result = JsonConvert.DeserializeObject<CancelFormChangeOwnedCrestItemResponse>(IncomingData.ToString());
            if(this.HudCtrl.HttpResponseErrorCheck(result) == false)
                return;

            // A canceled job leaves both caches, and its crest is added back to the player's owned
            // crests before the panel returns to the empty layout.
            if(result.IsCanceled)
            {
                CrestFormChangeSlotInfo info = null;

                if(CrestFormChangeSlotInfos.TryGetValue(this.SlotIdx, out info) == true)
                    CrestFormChangeSlotInfos.Remove(this.SlotIdx);

                var changeInfo = NetworkPlayer.FormChangeProgressInfo.FindBySlotIdx(this.SlotIdx);
                if(changeInfo != null)
                {
                    NetworkPlayer.FormChangeProgressInfo.Remove(changeInfo);

                    NetworkPlayer.OwnedCrestItem.Add(new HHCrestItemInfo(changeInfo.OwnedCrestItemInfo));
                }
                this.SelectSlotInfo = null;
                this.SetSlotObject();

                if(Singleton<HHPlayerSetting>.instance.AlertSetting_CrestFormChange == true)
                {
                    HHLocalNotification.Receive_CrestFormChangeComplete();
                }
            }
        }

        /// <summary>
        /// Collects the finished job in the selected slot, identified by the job's crest index.
        /// </summary>
        private void RequestReceipt()
        {
            if(this.isRequest == true)
                return;

            this.isRequest = true;
            HttpClient.ResponseDelegate += this.ReceiptFormChangeOwnedCrestItemDelegate;
            HttpClient.ReqReceiptFormChangeOwnedCrestItem(this.SelectSlotInfo.OwnedCrestItemInfo.OwnedCrestItemInfoIdx);
        }

        private void ReceiptFormChangeOwnedCrestItemDelegate(StringBuilder IncomingData)
        {
            this.isRequest = false;
            var result = JsonConvert.DeserializeObject<ReceiptFormChangeOwnedCrestItemResponse>(IncomingData.ToString());
            if(this.HudCtrl.HttpResponseErrorCheck(result) == false)
                return;

            // The received crest goes to the scene and is shown in the change-form popup. The slot
            // is then removed from both caches and all selection state is cleared, so the panel
            // redraws as an empty slot.
            if(result.OwnedCrestItemInfo != null)
            {
                var itemInfo = new HHCrestItemInfo(result.OwnedCrestItemInfo);

                if(this.NewCrestInfo != null)
                { this.NewCrestInfo(itemInfo); }

                HHRefineryScene.instance.OpenCrestPopup(itemInfo, HHCrestPopup.eCrestPopupType.ChangeForm);

                if(this.CrestFormChangeSlotInfos.ContainsKey(this.SelectSlotInfo.SlotIdx))
                    this.CrestFormChangeSlotInfos.Remove(this.SelectSlotInfo.SlotIdx);

                var changeInfo = NetworkPlayer.FormChangeProgressInfo.FindBySlotIdx(this.SlotIdx);
                if(changeInfo != null)
                    NetworkPlayer.FormChangeProgressInfo.Remove(changeInfo);

                this.SelectSlotInfo = null;
                this.CrestItemInfo = null;
                this.ShapeChangeItemInfo = null;
                this.SetSlotObject();

                if(Singleton<HHPlayerSetting>.instance.AlertSetting_CrestFormChange == true)
                {
                    HHLocalNotification.Receive_CrestFormChangeComplete();
                }
            }
        }
        #endregion
    }
}
