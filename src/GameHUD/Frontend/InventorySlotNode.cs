/*
 * Builds display-ready copies of owned inventory items and orders them by grade. The copy
 * constructor takes the counts and codes of a plain owned item, then fills the name, description,
 * grade, sell value and thumbnail by item code from the singleton localization and archetype
 * managers. The comparer hands only the two grades to the inherited CompareInverseInt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Telnolor.HiddenHeart.Networks;
using Telnolor.Core;

using DateTime = System.DateTime;
using Newtonsoft.Json;
using Telnolor.HiddenHeart.Archetype;


namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class OwnedShapeChangeItem : OwnedInventoryItemInfo
    {
        public OwnedShapeChangeItem()
            : base()
        { }

        /// <summary>
        /// The item must not be null, since its fields are read directly.
        /// </summary>
        public OwnedShapeChangeItem(OwnedInventoryItemInfo item)
        {
            OwnedItemInfoIdx = item.OwnedItemInfoIdx;
            ItemType = item.ItemType;
            ItemCode = item.ItemCode;
            AccumulateCount = item.AccumulateCount;
            UsedCount = item.UsedCount;

            Name = Telnolor.Core.NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(item.ItemCode);
            Descriptions = Telnolor.Core.NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextDesctiprion(item.ItemCode);
            var persistentInfo = Telnolor.Core.NxSingleton<HHArchetypeDataManager>.instance.GetPlayPersistentItemInfo(item.ItemCode);
            // With no persistent info for the code, ItemGrade and Sell stay 0 and ThumbImg stays
            // null.
            if (persistentInfo != null)
            {
                ItemGrade = persistentInfo.ItemGrade;
                Sell = persistentInfo.Sell;
                // A null or empty thumbnail name falls back to the archetype's item code.
                ThumbImg = string.IsNullOrEmpty(persistentInfo.ThumbImg) ? persistentInfo.ItemCode : persistentInfo.ThumbImg;
            }
        }

        public int ItemGrade { get; set; }
        public string Name { get; set; }
        public string Descriptions { get; set; }
        public int Sell { get; set; }
        public string ThumbImg { get; set; }
    }

    public class OwnedShapeChangeItemComparer : HHComparer<OwnedShapeChangeItem>
    {
        public OwnedShapeChangeItemComparer()
            : base()
        { }

        public override int Compare(OwnedShapeChangeItem x, OwnedShapeChangeItem y)
        {
            // No other field breaks ties between items of equal grade.
            return CompareInverseInt(x.ItemGrade, y.ItemGrade);
        }
    }
}
