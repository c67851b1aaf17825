/*
 * Passive item that revives its pawn once. GivenTo reads RecoveryHealth and ResurrectionDelay from
 * the timed archetype's option string and creates the resurrection special move. Resurrection
 * clears every timed item, sets health to 1, starts the move and its animation, and then disposes
 * this item so it works a single time.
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
	/// 复活道具
	/// </summary>
	public class HHResurrectionInventory : HHPassiveInventory
	{
        /// <summary>
        /// Defaults: RecoveryHealth must be overridden by the archetype option, while
        /// ResurrectionDelay may keep 3 seconds.
        /// </summary>
        private float RecoveryHealth = 0.25f;
        private float ResurrectionDelay = 3.0f;

        private HSM_Resurrection SMResurrection { get; set; }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (thisTimedInventoryArchetype != null)
            {
                if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "RecoveryHealth"))
                {
                    // Clamped to 0.25..2, so an option of 0.1 becomes 0.25 and 3.5 becomes 2. A
                    // missing option throws instead of keeping the default.
                    RecoveryHealth = Mathf.Clamp(NxGameInfo.GetFloatOption(thisTimedInventoryArchetype.OverrideOpt, "RecoveryHealth", 1f), 0.25f, 2f);
                }
                else throw new System.NullReferenceException("OverrideOpt is invalid!! 'RecoveryHealth' NOT FOUND");
                if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "ResurrectionDelay"))
                {
                    // Optional; a negative delay becomes 0.
                    ResurrectionDelay = Mathf.Max(NxGameInfo.GetFloatOption(thisTimedInventoryArchetype.OverrideOpt, "ResurrectionDelay", 1f), 0f);
                }
            }
            else throw new System.NullReferenceException("thisTimedInventoryArchetype is NULL");

            // Runs after the options are read and before CreateSM, because the move is created on
            // the myGamePawn that the base call sets.
            base.GivenTo(thisPawn, bDoNotActivate);

            SMResurrection = this.myGamePawn.CreateSM(HHGamePawn.ESpecialMove.SM_Resurrection, typeof(HSM_Resurrection)) as HSM_Resurrection;

            // Without the special move the item cannot work, so giving it fails with an exception.
            if (SMResurrection == null) throw new System.NullReferenceException("SpecialMove HSM_Resurrection invalid!!");
            
            return;
        }
        public bool Resurrection(HHTeamGame GameInfo, string DamageTypeName, Vector3 HitLoc)
        {
            // Returns false and leaves the pawn untouched when any prerequisite is missing.
            if (GameInfo == null || myGamePawn == null || SMResurrection == null) return false;

            myGamePawn.Unfreeze();
            RemoveTimedInventory(); //清理异常状态，效果
            // Health is set to 1 before DoSpecialMove. The recovery fraction and delay go to the
            // animation call.
            myGamePawn.Health = 1;
            myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Resurrection, true);
            if (SMResurrection != null)
            {
                SMResurrection.PlayResurrectionAnimation(DamageTypeName, HitLoc, RecoveryHealth, ResurrectionDelay);
            }
            // Disposing itself makes the resurrection single use.
            Dispose();  //  killme
            return true;
        }

        private void RemoveTimedInventory()
        {
            if (myGamePawn != null && myGamePawn.InvManager != null)
            {
                // The list is fetched once, and every HHTimedInventory node in it is disposed.
                var aLink = myGamePawn.InvManager.GetInventorys<HHTimedInventory>();
                for (NxLinkedList<HHTimedInventory> narallList = aLink; narallList != null; narallList = narallList.Next)
                {
                    if (narallList.Node != null)
                    {
                        narallList.Node.Dispose();
                    }
                }
            }
        }
	}
}
