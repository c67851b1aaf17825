/*
 * A debuff that sets the Blind bit in the pawn's skill-block and AI-attack flag sets while active.
 * Raid bosses are left untouched.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHInvDebuff_Blind : HHInv_DebuffBase
	{
		public HHInvDebuff_Blind() : base()
		{
		}

		public override void AdjustTimedPower(Telnolor.Engine.NxGamePawn Pawn, bool bRemove)
		{
			base.AdjustTimedPower(Pawn, bRemove);

			HHGamePawn hgp = Pawn as HHGamePawn;
			if(hgp != null && !hgp.IsRaidBoss)
			{
				if( bRemove )
				{
					// Only the Blind bit is cleared, so other bits in the same flag fields survive
					// removal.
					hgp.bCanNotBeUsedSkill &= ~CommonConstant.ECanNotBeUsedSkillType.ECanNotBeUsedSkillType_Blind;
					hgp.CanAIAttackFlags &= ~CommonConstant.EAIAttackFlag.EAIAttackFlag_Blind;
				}
				else
				{
					hgp.bCanNotBeUsedSkill |= CommonConstant.ECanNotBeUsedSkillType.ECanNotBeUsedSkillType_Blind;
					hgp.CanAIAttackFlags |= CommonConstant.EAIAttackFlag.EAIAttackFlag_Blind;
				}
			}
		}
	}
}
