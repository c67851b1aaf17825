/*
 * Base for stacking passive items. Picking up a second item of the same exact type adds its
 * appliedValue to the item already held.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// 被动道具基类
	/// </summary>
	public class HHPassiveInventory : HHInventory
	{
        private HHSkillInventory.TimedInventoryArchetype _thisTimedInventoryArchetype;

		public HHSkillInventory.TimedInventoryArchetype thisTimedInventoryArchetype
		{
			get
			{
				return _thisTimedInventoryArchetype;
			}

			set
			{
				_thisTimedInventoryArchetype = value;
			}
		}

        public float appliedValue;

        public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
        {
            // Matches only when the incoming item's runtime type equals cachedType exactly. For
            // example, held 5 plus incoming 3 gives 8, and returning true refuses the new item.
            if (InventoryItem.GetType() == cachedType)
            {
                appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
                return true;
            }
            return false;
        }
	}
}
