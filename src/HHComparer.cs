/*
 * Defines a family of IComparer<T> implementations that order game records for sorting. Each one
 * is a chain of key comparisons, and a later key is consulted only when every earlier key ties.
 * HHComparer<T> supplies the shared helpers, which return only -1, 0 or 1 in ascending or inverse
 * (descending) order for ints, floats, 64-bit ints, dates and bools. Subclasses override Compare
 * and chain those helpers. The comparers keep no per-call state, so one instance can be reused
 * across sorts; the only field, in OrganizeExpeditionInfoDataComparer, is a lazily cached manager
 * reference. The character comparers end on the 64-bit OwnedCharInfoIdx, so records that differ
 * only there still get a fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// Base comparer: a subclass overrides Compare and builds its order from the protected helpers
    /// below, each of which maps a pair of values to -1, 0 or 1.
    /// </summary>
    public class HHComparer<T>: IComparer<T>
    {
        public HHComparer() {}

        /// <summary>
        /// The default treats every pair as equal, so a sort using an unextended
        /// HHComparer&lt;T&gt; imposes no order of its own; because List&lt;T&gt;.Sort is not
        /// stable, the items may still be reordered.
        /// </summary>
        public virtual int Compare(T x, T y) { return 0; }

        /// <summary>
        /// Ascending: a smaller x returns -1, so (2, 7) gives -1 and (7, 2) gives 1. Relational
        /// tests keep the sign right even for extremes such as int.MinValue against int.MaxValue.
        /// </summary>
        protected int CompareInt(int x, int y)
        {
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }

        /// <summary>
        /// Descending counterpart of CompareInt: (2, 7) gives 1, so larger values sort first.
        /// </summary>
        protected int CompareInverseInt(int x, int y)
        {
            if (x > y) return -1;
            if (x < y) return 1;
            return 0;
        }

        /// <summary>
        /// Ascending float order; every relational test involving NaN is false, so a NaN operand
        /// returns 0 against any value.
        /// </summary>
        protected int CompareFloat(float x, float y)
        {
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }

        /// <summary>
        /// Descending float order, with the same NaN behaviour as CompareFloat.
        /// </summary>
        protected int CompareInverseFloat(float x, float y)
        {
            if (x > y) return -1;
            if (x < y) return 1;
            return 0;
        }

        /// <summary>
        /// Ascending order for 64-bit values, used as the final tie-breaker on OwnedCharInfoIdx in
        /// the character comparers below.
        /// </summary>
        protected int CompareInt64(System.Int64 x, System.Int64  y)
        {
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }

        /// <summary>
        /// Descending order for 64-bit values.
        /// </summary>
        protected int CompareInverseInt64(System.Int64 x, System.Int64  y)
        {
            if (x > y) return -1;
            if (x < y) return 1;
            return 0;
        }

        /// <summary>
        /// Ascending DateTime order, earliest first; DateTime operators compare ticks only, so Kind
        /// plays no part.
        /// </summary>
        protected int CompareDate(System.DateTime x, System.DateTime y)
        {
            if (x < y) return -1;
            if (x > y) return 1;
            return 0;
        }

        /// <summary>
        /// Descending DateTime order, latest first; NoticeComparer uses it to put newer RegDate
        /// entries ahead.
        /// </summary>
        protected int CompareInverseDate(System.DateTime x, System.DateTime y)
        {
            if (x > y) return -1;
            if (x < y) return 1;
            return 0;
        }

        /// <summary>
        /// true sorts before false: (true, false) gives -1 and (false, true) gives 1.
        /// </summary>
        protected int CompareBool(bool x, bool y)
        {
            if (x == y) return 0;
            if (x) return -1;
            return 1;
        }

        /// <summary>
        /// false sorts before true: (true, false) gives 1; ClientExpeditionUserComparer relies on
        /// this to list entries whose isTaken is false first.
        /// </summary>
        protected int CompareInverseBool(bool x, bool y)
        {
            if (x == y) return 0;
            if (x) return 1;
            return -1;
        }
    }

    /// <summary>
    /// Orders replication info by SlotIndex ascending, with no further tie-breaker, so equal slots
    /// compare as 0.
    /// </summary>
    public class PRIComparer : HHComparer<HHPlayerReplicationInfo>
    {
        public PRIComparer(){}

        public override int Compare(HHPlayerReplicationInfo x, HHPlayerReplicationInfo y)
        {
            return CompareInt(x.SlotIndex, y.SlotIndex);
        }
    }


    public class OrganizeExpeditionInfoDataComparer : HHComparer<OrganizeExpeditionInfoData>
    {
        /// <summary>
        /// Backing field for ArchetypeMgr, filled on the first read.
        /// </summary>
        HHArchetypeDataManager _ArchetypeMgr;
        /// <summary>
        /// Fetches the NxSingleton instance on first read and reuses it afterwards; if that
        /// instance is null, the lookup repeats on every read.
        /// </summary>
        HHArchetypeDataManager ArchetypeMgr
        {
            get
            {
                if(null == _ArchetypeMgr)
                    _ArchetypeMgr = NxSingleton<HHArchetypeDataManager>.instance;
                return _ArchetypeMgr;
            }
        }

        public OrganizeExpeditionInfoDataComparer(){}

        /// <summary>
        /// AfterEquipSlotIdx ascending, then BeforeEquipSlotIdx descending, because the arguments
        /// are swapped on the second key. For example, with (after 1, before 4) and (after 1,
        /// before 2), the first key ties and the before-4 entry comes first.
        /// </summary>
        public override int Compare(OrganizeExpeditionInfoData x, OrganizeExpeditionInfoData y)
        {
            var ret = CompareInt(x.AfterEquipSlotIdx, y.AfterEquipSlotIdx);
            if(0 == ret)
                ret = CompareInt(y.BeforeEquipSlotIdx, x.BeforeEquipSlotIdx);
            return ret;
        }
    }

	/// <summary>
	/// Orders archetypes by Level, then Grade, then CID, all ascending.
	/// </summary>
	public class CharacterArchetypeComparer : HHComparer<HHCharacterInfoArchetype>
	{
		public CharacterArchetypeComparer(){}

		public override int Compare(HHCharacterInfoArchetype x, HHCharacterInfoArchetype y)
		{
			var ret = CompareInt(x.Level, y.Level);
			if(0 == ret)
				ret = CompareInt(x.Grade, y.Grade);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);
			return ret;
		}
	}

    /// <summary>
    /// Level descending first. Ties fall through to Grade descending, Class ascending, CID
    /// ascending, EXP descending and finally OwnedCharInfoIdx ascending. For example, with two
    /// level-10 characters of grades 3 and 5, Level ties and the grade-5 one comes first.
    /// </summary>
    public class LevelDescendingComparer : HHComparer<OwnedCharInfo>
    {
        public LevelDescendingComparer(){}

        public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
        {
            var ret = CompareInt(y.Level, x.Level);
            if(0 == ret)
                ret = CompareInt(y.Grade, x.Grade);

            if(0 == ret)
                ret = CompareInt(x.Class, y.Class);

            if(0 == ret)
                ret = CompareInt(x.CID, y.CID);

            if(0 == ret)
                ret = CompareInt(y.EXP, x.EXP);

            if(0 == ret)
                ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

            return ret;
        }
    }

    /// <summary>
    /// Same chain as LevelDescendingComparer except that Level is ascending; the first tie-breaker,
    /// Grade, stays descending.
    /// </summary>
    public class LevelAscendingComparer : HHComparer<OwnedCharInfo>
    {
        public LevelAscendingComparer(){}

		public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
		{
			var ret = CompareInt(x.Level, y.Level);
			if(0 == ret)
				ret = CompareInt(y.Grade, x.Grade);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
    }

	/// <summary>
	/// Grade descending first, then Level descending, then Class, CID, EXP and OwnedCharInfoIdx in
	/// the same directions as the level comparers.
	/// </summary>
	public class GradeDescendingComparer : HHComparer<OwnedCharInfo>
	{
		public GradeDescendingComparer(){}

		public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
		{
			var ret = CompareInt(y.Grade, x.Grade);
			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);
			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

	/// <summary>
	/// GradeDescendingComparer with the primary key flipped to Grade ascending; Level is still
	/// compared descending on ties.
	/// </summary>
	public class GradeAscendingComparer : HHComparer<OwnedCharInfo>
	{
		public GradeAscendingComparer(){}

		public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
		{
			var ret = CompareInt(x.Grade, y.Grade);
			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);
			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

    /// <summary>
    /// CID ascending first, so entries sharing a CID group together. Inside each group, Grade and
    /// then Level are descending, before Class, EXP and OwnedCharInfoIdx.
    /// </summary>
    public class CIDAscendingComparer : HHComparer<OwnedCharInfo>
    {
        public CIDAscendingComparer(){}

		public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
		{
			var ret = CompareInt(x.CID, y.CID);
			if(0 == ret)
				ret = CompareInt(y.Grade, x.Grade);

			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
    }

    /// <summary>
    /// Same as CIDAscendingComparer but with CID descending.
    /// </summary>
    public class CIDDescendingComparer : HHComparer<OwnedCharInfo>
    {
        public CIDDescendingComparer(){}

        public override int Compare(OwnedCharInfo x, OwnedCharInfo y)
        {
            var ret = CompareInt(y.CID, x.CID);
            if(0 == ret)
                ret = CompareInt(y.Grade, x.Grade);

            if(0 == ret)
                ret = CompareInt(y.Level, x.Level);

            if(0 == ret)
                ret = CompareInt(x.Class, y.Class);

            if(0 == ret)
                ret = CompareInt(y.EXP, x.EXP);

            if(0 == ret)
                ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

            return ret;
        }
    }


    /// <summary>
    /// Mirrors LevelDescendingComparer key for key, applied to ClientExpeditionInfo's fields of the
    /// same names.
    /// </summary>
    public class ExpeditionInfoLevelDescendingComparer : HHComparer<ClientExpeditionInfo>
	{
		public ExpeditionInfoLevelDescendingComparer(){}

		public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
		{
			var ret = CompareInt(y.Level, x.Level);
			if(0 == ret)
				ret = CompareInt(y.Grade, x.Grade);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

    /// <summary>
    /// Mirrors LevelAscendingComparer for ClientExpeditionInfo.
    /// </summary>
    public class ExpeditionInfoLevelAscendingComparer : HHComparer<ClientExpeditionInfo>
    {
        public ExpeditionInfoLevelAscendingComparer(){}

		public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
		{
			var ret = CompareInt(x.Level, y.Level);
			if(0 == ret)
				ret = CompareInt(y.Grade, x.Grade);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

    /// <summary>
    /// Mirrors GradeDescendingComparer for ClientExpeditionInfo.
    /// </summary>
    public class ExpeditionInfoGradeDescendingComparer : HHComparer<ClientExpeditionInfo>
	{
        public ExpeditionInfoGradeDescendingComparer(){}

		public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
		{
			var ret = CompareInt(y.Grade, x.Grade);
			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

    /// <summary>
    /// Mirrors GradeAscendingComparer for ClientExpeditionInfo.
    /// </summary>
    public class ExpeditionInfoGradeAscendingComparer : HHComparer<ClientExpeditionInfo>
	{
        public ExpeditionInfoGradeAscendingComparer(){}

		public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
		{
			var ret = CompareInt(x.Grade, y.Grade);
			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(x.CID, y.CID);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
	}

    /// <summary>
    /// Mirrors CIDAscendingComparer for ClientExpeditionInfo.
    /// </summary>
    public class ExpeditionInfoCIDAscendingComparer : HHComparer<ClientExpeditionInfo>
    {
        public ExpeditionInfoCIDAscendingComparer(){}

		public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
		{
			var ret = CompareInt(x.CID, y.CID);
			if(0 == ret)
				ret = CompareInt(y.Grade, x.Grade);

			if(0 == ret)
				ret = CompareInt(y.Level, x.Level);

			if(0 == ret)
				ret = CompareInt(x.Class, y.Class);

			if(0 == ret)
				ret = CompareInt(y.EXP, x.EXP);

			if(0 == ret)
				ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

			return ret;
		}
    }

    /// <summary>
    /// Mirrors CIDDescendingComparer for ClientExpeditionInfo.
    /// </summary>
    public class ExpeditionInfoCIDDescendingComparer : HHComparer<ClientExpeditionInfo>
    {
        public ExpeditionInfoCIDDescendingComparer(){}

        public override int Compare(ClientExpeditionInfo x, ClientExpeditionInfo y)
        {
            var ret = CompareInt(y.CID, x.CID);
            if(0 == ret)
                ret = CompareInt(y.Grade, x.Grade);

            if(0 == ret)
                ret = CompareInt(y.Level, x.Level);

            if(0 == ret)
                ret = CompareInt(x.Class, y.Class);

            if(0 == ret)
                ret = CompareInt(y.EXP, x.EXP);

            if(0 == ret)
                ret = CompareInt64(x.OwnedCharInfoIdx, y.OwnedCharInfoIdx);

            return ret;
        }
    }


    /// <summary>
    /// ViewOrder ascending, written inline rather than through CompareInt. Equal ViewOrder gives 0
    /// and leaves those items' relative position to the sort.
    /// </summary>
    public class ItemInfoComparer : HHComparer<cgt_ShopItemInfo>
    {
        public ItemInfoComparer(){}

        public override int Compare(cgt_ShopItemInfo x, cgt_ShopItemInfo y)
        {
            if(x.ViewOrder < y.ViewOrder) return -1;
            if(x.ViewOrder > y.ViewOrder) return 1;
            return 0;
        }

    }

    /// <summary>
    /// The same ViewOrder-ascending order, for limited shop entries.
    /// </summary>
    public class LimitedShopItemInfoDataComparer : HHComparer<LimitedShopItemInfoData>
    {
        public LimitedShopItemInfoDataComparer(){}

        public override int Compare(LimitedShopItemInfoData x, LimitedShopItemInfoData y)
        {
            if(x.ViewOrder < y.ViewOrder) return -1;
            if(x.ViewOrder > y.ViewOrder) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Applies the NoticeType rule first; only when it returns 0 are notices ordered newest RegDate
    /// first.
    /// </summary>
    public class NoticeComparer : HHComparer<NoticeInfo>
    {
        public NoticeComparer(){}

        public override int Compare(NoticeInfo x, NoticeInfo y)
        {
            var ret = CompareNoticeType(x.NoticeType, y.NoticeType);

            if(0 == ret)
                ret = CompareInverseDate(x.RegDate, y.RegDate);

            return ret;
        }

        /// <summary>
        /// Only type 5 is special: when at least one side is below 5, a side equal to 5 sorts after
        /// the other. For example, (5, 3) gives 1 and (3, 5) gives -1, while (5, 7), (3, 4) and (6,
        /// 8) all give 0 and leave the date to decide.
        /// </summary>
        protected int CompareNoticeType(int x, int y)
        {
            if(5 > x || 5 > y)
            {
                if(5 == x) return 1;
                if(5 == y) return -1;
            }
            return 0;
        }

    }
}
