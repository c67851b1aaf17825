using UnityEngine;

namespace Telnolor.HiddenHeart.Networks
{
    public class OwnedInventoryItemInfo
    {
        public long OwnedItemInfoIdx { get; set; }		//-- 보유 인벤토리 아이템 Idx
        public int ItemType { get; set; }					//-- 아이템 타입
        public string ItemCode { get; set; }				//-- 아이템 클래스명
        public int AccumulateCount { get; set; }					//-- 획득 갯수
        public int UsedCount { get; set; }						//-- 사용 개수
        /// <summary>
        /// Remaining amount is what was gained minus what was used: 5 gained and 2 used leaves 3.
        /// It goes negative if UsedCount exceeds AccumulateCount.
        /// </summary>
        public int Count { get { return AccumulateCount - UsedCount; } }

    }
}
