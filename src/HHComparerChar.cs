/*
 * Sorts crest items, inventory items, expedition users, stage records and mail entries with
 * comparers built on HHComparer<T>'s helpers. The crest comparers share one layout: items whose
 * StatType equals the comparer's chosen value (1, 2 or 3) come first, and the other StatTypes
 * follow in ascending order. Ties then fall through ItemGrade, EnchantLv descending, and
 * CrestFormType and CrestItemType ascending. The plain variants take ItemGrade descending and the
 * Ascend variants take it ascending. The Inv variants apply the same logic to
 * HHInventoryScene.InventoryItemData instead of HHCrestItemInfo, and every Compare is stateless
 * and returns -1, 0 or 1.
 */
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD.Frontend;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// The preferred StatType is 1. For example, StatTypes 3, 1, 2 sort to 1, 2, 3; without a 1,
    /// the values 2 and 3 keep plain ascending order.
    /// </summary>
    public class CrestInfoSTRComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoSTRComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            // Nested conditional: equal types tie; otherwise the side holding 1 comes first
            // outright, and plain CompareInt decides only when neither side is 1.
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 1) ?
                                -1 : (y.StatType == 1) ?
                                1 : CompareInt(x.StatType, y.StatType);
            // Within one stat type, higher ItemGrade comes first, then higher EnchantLv.
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            // Final keys are ascending; items equal on all five keys compare as 0.
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// The preferred StatType is 2, so types 1, 2, 3 sort to 2, 1, 3; the tie-breakers match
    /// CrestInfoSTRComparer.
    /// </summary>
    public class CrestInfoDEXComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoDEXComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            // The side with StatType 2 wins whenever the types differ; otherwise the plain numeric
            // order decides, for example 1 before 3.
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 2) ?
                                -1 : (y.StatType == 2) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// The preferred StatType is 3, so types 1, 2, 3 sort to 3, 1, 2; the tie-breakers match
    /// CrestInfoSTRComparer.
    /// </summary>
    public class CrestInfoWISComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoWISComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 3) ?
                                -1 : (y.StatType == 3) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Like CrestInfoSTRComparer but with ItemGrade ascending, lowest grade first; EnchantLv stays
    /// descending.
    /// </summary>
    public class CrestInfoSTRAscendComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoSTRAscendComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 1) ?
                                -1 : (y.StatType == 1) ?
                                1 : CompareInt(x.StatType, y.StatType);
            // This key is the only difference from the descending variant.
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Prefers StatType 2 like CrestInfoDEXComparer, but with ItemGrade ascending.
    /// </summary>
    public class CrestInfoDEXAscendComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoDEXAscendComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 2) ?
                                -1 : (y.StatType == 2) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Prefers StatType 3 like CrestInfoWISComparer, but with ItemGrade ascending.
    /// </summary>
    public class CrestInfoWISAscendComparer : HHComparer<HHCrestItemInfo>
    {
        public CrestInfoWISAscendComparer() {}

        public override int Compare(HHCrestItemInfo x, HHCrestItemInfo y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 3) ?
                                -1 : (y.StatType == 3) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoSTRComparer, read from inventory item data.
    /// </summary>
    public class InvCrestInfoSTRComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoSTRComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 1) ?
                                -1 : (y.StatType == 1) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoDEXComparer, for inventory item data.
    /// </summary>
    public class InvCrestInfoDEXComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoDEXComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 2) ?
                                -1 : (y.StatType == 2) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoWISComparer, for inventory item data.
    /// </summary>
    public class InvCrestInfoWISComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoWISComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {

            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 3) ?
                                -1 : (y.StatType == 3) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInverseInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoSTRAscendComparer, for inventory item data.
    /// </summary>
    public class InvCrestInfoSTRAscendComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoSTRAscendComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 1) ?
                                -1 : (y.StatType == 1) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoDEXAscendComparer, for inventory item data.
    /// </summary>
    public class InvCrestInfoDEXAscendComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoDEXAscendComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 2) ?
                                -1 : (y.StatType == 2) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// Same key chain as CrestInfoWISAscendComparer, for inventory item data.
    /// </summary>
    public class InvCrestInfoWISAscendComparer : HHComparer<HHInventoryScene.InventoryItemData>
    {
        public InvCrestInfoWISAscendComparer() {}

        public override int Compare(HHInventoryScene.InventoryItemData x, HHInventoryScene.InventoryItemData y)
        {
            var ret = (x.StatType == y.StatType) ?
                                0 :
                                (x.StatType == 3) ?
                                -1 : (y.StatType == 3) ?
                                1 : CompareInt(x.StatType, y.StatType);
            if(0 == ret)
                ret = CompareInt(x.ItemGrade, y.ItemGrade);
            if(0 == ret)
                ret = CompareInverseInt(x.EnchantLv, y.EnchantLv);
            if(0 == ret)
                ret = CompareInt(x.CrestFormType, y.CrestFormType);
            if(0 == ret)
                ret = CompareInt(x.CrestItemType, y.CrestItemType);
            return ret;
        }
    }

    /// <summary>
    /// isTaken false first, then BattlePower descending, then PlayerLevel descending. For example,
    /// an untaken user with power 500 sorts before a taken user with power 900, despite the lower
    /// power.
    /// </summary>
    public class ClientExpeditionUserComparer : HHComparer<HHClientExpeditionUser>
    {
        public ClientExpeditionUserComparer() {}

        public override int Compare(HHClientExpeditionUser x, HHClientExpeditionUser y)
        {
            // CompareInverseBool puts false before true, so untaken users lead the list.
            var ret = CompareInverseBool(x.isTaken, y.isTaken);
            if(0 == ret)
                ret = CompareInverseInt(x.BattlePower, y.BattlePower);
            if(0 == ret)
                ret = CompareInverseInt(x.PlayerLevel, y.PlayerLevel);

            return ret;
        }
    }

    /// <summary>
    /// All four keys are ascending, so stages group by MatchType, then StageType and
    /// GameDifficulty, and run in StageSeq order inside each group.
    /// </summary>
    public class StageInfoComparer : HHComparer<cgt_StageInfo>
    {
        public StageInfoComparer()
        {
        }

        public override int Compare(cgt_StageInfo x, cgt_StageInfo y)
        {
            // MatchType outranks every other key; two stages with different match types are never
            // compared on StageSeq.
            var ret = CompareInt(x.MatchType, y.MatchType);

            if(0 == ret)
                ret = CompareInt(x.StageType, y.StageType);

            if(0 == ret)
                ret = CompareInt(x.GameDifficulty, y.GameDifficulty);

            if(0 == ret)
                ret = CompareInt(x.StageSeq, y.StageSeq);

            return ret;
        }
    }

    public class PostDataComparer : HHComparer<HHMessageBoxScene.PostData>
    {
        public PostDataComparer()
        {
        }

        /// <summary>
        /// Earliest ExpDate first, then MailCategory ascending, then MailBoxIdx ascending.
        /// </summary>
        public override int Compare(HHMessageBoxScene.PostData x, HHMessageBoxScene.PostData  y)
        {
            // Mail that expires sooner is placed ahead; MailCategory is consulted only for equal
            // expiry times.
            var ret = CompareDate(x.ExpDate, y.ExpDate);

            if(0 == ret)
                ret = CompareInt(x.MailCategory, y.MailCategory);

            // Equal indices give 0 through the shortcut, and unequal ones go to CompareInt64,
            // which puts the smaller index first.
            if(0 == ret)
                ret = x.MailBoxIdx == y.MailBoxIdx ? 0 : CompareInt64(x.MailBoxIdx, y.MailBoxIdx);

            return ret;
        }
    }
}
