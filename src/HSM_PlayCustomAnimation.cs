/*
 * Plays AnimName on the owning pawn when the move starts and counts each animation-end
 * notification in currentLoopCount. When the single play (loopCount 0) or the loopCount-th play
 * finishes, the move either ends or, if bOnAnimEndFreeze is set and GetFreezeTime returns a
 * positive value, freezes the pawn for that time instead. A negative loopCount leaves ending to
 * other logic. SpecialMoveEnded resets loopCount to 0, so a caller must set loopCount,
 * bOnAnimEndFreeze and GetFreezeTime again before each start.
 */
using UnityEngine;

using Telnolor;
using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart
{
	public class HSM_PlayCustomAnimation : HHSpecialMove 
	{
		/*
		 * 動畫要播放的次數
		 * 等於 0 : 播放一次即結束招式
		 * 大於 0 : 循環播放該動畫，直到特定邏輯結束該招式，或是播放次數達到該數值即結束招式
		 * 小於 0 : 循環播放該動畫，直到特定邏輯結束該招式。
		 */
		public int loopCount;
		
		/// <summary>
		/// Number of animation-end notifications since the move started; cleared on both start and
		/// end and compared with loopCount in SM_AnimEndNotify.
		/// </summary>
		int currentLoopCount = 0;
        /*
         * 決定動畫端給予該招式冰凍時間的數值。
         * 由 SM_AnimEndNotify 判斷 loopCount 是否為 0 或是播放次數是否達到，當條件滿足後，
         * bOnAnimEndFreeze 為 false 則把招式結束，為 true 則判斷 GetFreezeTime 數值來給予冰凍時間，
         * 當 GetFreezeTime 數值小於等於 0，則結束招式。
         */
		public System.Func<float> GetFreezeTime;
		
        /// <summary>
        /// Besides choosing freeze or end when playback finishes, this also sets the blend-out at
        /// start: 0.033333335 seconds when true, 0 when false.
        /// </summary>
        public bool bOnAnimEndFreeze 
		{
			get;
			set;
		}
		
		/// <summary>
		/// 決定是否可以使用該招式
		/// </summary>
		/// <returns></returns>
		protected override bool InternalCanDoSpecialMove()
		{
			// Refuses the move when there is no owner or its Health is 0 or less.
			return HHPawnOwner != null && HHPawnOwner.Health > 0;
		}

        /// <summary>
        /// 決定是否可以疊加該招式
        /// </summary>
        /// <param name="NextMove"></param>
        /// <returns></returns>
		public override bool CanChainMove(HHGamePawn.ESpecialMove NextMove) 
		{
			return true;
		}

        /// <summary>
        /// 決定是否可以合併該招式(目前看不懂用處)
        /// </summary>
        /// <param name="InMove"></param>
        /// <returns></returns>
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove) 
		{
			return true;
		}
		
        /// <summary>
        /// 招式開始時執行
        /// </summary>
        /// <param name="bForced"></param>
        /// <param name="PrevMove"></param>
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove) 
		{
            // Clears the count so a restarted move counts its plays from zero again.
            currentLoopCount = 0;
			// With no owner or an empty AnimName nothing is played here, and the move stays
			// started without any playback of its own.
			if(HHPawnOwner != null && !string.IsNullOrEmpty(AnimName)) 
			{
				// A positive AnimationDuration plays the animation over that length, otherwise at
				// SpeedModifier; the fourth argument is false only for loopCount 0, matching the
				// single-play case.
				if(AnimationDuration > 0) {
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration, true, (loopCount == 0) ? false : true, 0);
				} else {
					HHPawnOwner.SM_Play(AnimName, SpeedModifier, true, (loopCount == 0) ? false : true, 0);
				}

				if (HHPawnOwner.spineAnimation != null)
				{
					if (bOnAnimEndFreeze)
						HHPawnOwner.spineAnimation.PendingBlendOutTime = 0.033333335f;
					else
						HHPawnOwner.spineAnimation.PendingBlendOutTime = 0f;
				}
			}
        }
		
        /// <summary>
        /// 招式結束時呼叫
        /// </summary>
        /// <param name="PrevMove"></param>
        /// <param name="NextMove"></param>
        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) 
		{
            currentLoopCount = 0;
            // Clearing loopCount means the next start plays once unless the caller sets loopCount
            // again.
            loopCount = 0;
			
			base.SpecialMoveEnded(PrevMove, NextMove);
		}
		
        /// <summary>
        /// 動畫結束通知
        /// </summary>
        /// <param name="skeletonAnimation">動畫座標系</param>
        /// <param name="state">正在使用的動畫</param>
        /// <param name="trackIndex">好像沒用到</param>
        /// <param name="loopCount">好像沒用到</param>
		public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
			// Counted before any check, so the count also advances while loopCount is negative.
			currentLoopCount++;
			
			// Negative loopCount: playback keeps repeating and only other logic can end the move.
			if (this.loopCount < 0)
				return;
			
			if(this.loopCount == 0) {
				if(HHPawnOwner != null) {
					// Blend-out is zeroed on the state before the move ends or the pawn is frozen.
					state.PendingBlendOutTime = 0;
					if(!bOnAnimEndFreeze) {
						HHPawnOwner.EndSpecialMove (HHGamePawn.ESpecialMove.SM_None);
					} else if (GetFreezeTime != null) {
						// A positive freeze time freezes the pawn and keeps the move active; 0 or
						// less ends the move instead.
						float FreezeTime = GetFreezeTime();
						if (FreezeTime > 0) {
							HHPawnOwner.Freeze (FreezeTime);
						} else {
							HHPawnOwner.EndSpecialMove (HHGamePawn.ESpecialMove.SM_None);
						}
					} else {
						HHPawnOwner.EndSpecialMove (HHGamePawn.ESpecialMove.SM_None);
                    }
				}
			} else if (this.loopCount == currentLoopCount) {
				if(HHPawnOwner != null) {
					state.PendingBlendOutTime = 0;
					if(!bOnAnimEndFreeze) {
						HHPawnOwner.EndSpecialMove (HHGamePawn.ESpecialMove.SM_None);
                    } else if (GetFreezeTime != null) {
						float FreezeTime = GetFreezeTime();
						if (FreezeTime > 0) {
							HHPawnOwner.Freeze (FreezeTime);
						} else {
							HHPawnOwner.EndSpecialMove(HHGamePawn.ESpecialMove.SM_None);
						}
					} else {
						HHPawnOwner.EndSpecialMove (HHGamePawn.ESpecialMove.SM_None);
                    }
				}
			}
        }
    }
}
