/*
 * Shows a loading screen with the premium character's maximum-level profile. After the base setup,
 * SetupPremiumGacha fills name, picture, grade icons, level, four stats and a computed battle
 * power from the premium info. The category sprite and skill icons are only set when a character
 * archetype exists for the ID, with GetSkillCode supplying one skill code per SkillIcons slot.
 */
using UnityEngine;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHScenarioLoadingScene : HHLoadingScene
	{
		public HHUILabel lblPremiumCharName;
		public Transform RankIcons;
		public UISprite sprCharacterCategory;
		
		public UITexture texFullShot;
		public HHUILabel lblLevel;
		public HHUILabel lblATK;
		public HHUILabel lblPDEF;
		public HHUILabel lblHP;
		public HHUILabel lblMDEF;
		public HHUILabel lblBattlePower;
		/// <summary>
		/// The length of this array sets how many skill codes GetSkillCode collects.
		/// </summary>
		public UITexture[] SkillIcons;
		
		protected override void Start()
		{
			base.Start();
			SetupPremiumGacha();
		}
		
		void SetupPremiumGacha()
		{
			cgt_PremiumCharInfo pci = NxSingleton<HHArchetypeDataManager>.instance.GetPremiumCharInfo();
			if (pci == null)
			{
				return;
			}
			
			HHCharacterInfoArchetype dataArc = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(pci.CID);
			
			if (dataArc != null)
			{
				if (null != sprCharacterCategory)
					sprCharacterCategory.spriteName = string.Format( "CharType_{0}", dataArc.GetCharacterCategory.ToString() );
				
				// Null comes back for a non-positive ID, missing icons or missing skill info, and
				// then no icon is set.
				string[] skilCodes = GetSkillCode(pci.CID);
				if (skilCodes != null)
				{
					// Every slot is passed to SetSkill, including slots left null when there are
					// fewer non-empty codes than icons.
					for(int i = 0, max = skilCodes.Length ; i < max ; ++i)
						NxSingleton<HHGameHUDHelper>.instance.SetSkill(skilCodes[i], ref SkillIcons[i]);
				}
			}
			
			
			if (lblPremiumCharName != null)
			{
				lblPremiumCharName.SetText(NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(pci.CID));
			}
			
			if (texFullShot != null)
			{
				NxSingleton<HHGameHUDHelper>.instance.SetPicture(pci.CID, ref texFullShot);
			}


			if (RankIcons != null)
			{
				// Grade icons are drawn through the shared helper with depth 9.
				HHGameHUDHelper.SetGradeIcon(RankIcons, pci.MaxGrade, 9);
			}

			if (lblLevel != null)
			{
				lblLevel.SetText(string.Format("Lv. {0}", pci.MaxLevel));
			}
			
			if (lblHP != null)
			{
				lblHP.SetText(string.Format("{0:#,##0}", pci.MaxHP));
			}
			if (lblATK != null)
			{
				lblATK.SetText(string.Format("{0:#,##0}", pci.MaxAttack));
			}
			if (lblPDEF != null)
			{
				lblPDEF.SetText(string.Format("{0:#,##0}", pci.MaxPhysicalDefence));
			}
			if (lblMDEF != null)
			{
				lblMDEF.SetText(string.Format("{0:#,##0}", pci.MaxMagicalDefence));
			}
			
			if (lblBattlePower != null)
			{
				// Without an archetype the AGI input falls back to 1.0, so battle power is still
				// computed.
				int power = HHGameHUDHelper.CalculateBattlePower(
					pci.CID, pci.MaxLevel, 
					pci.MaxAttack, pci.MaxPhysicalDefence, pci.MaxMagicalDefence, pci.MaxHP,
				    dataArc != null ? dataArc.AGI : 1.0f);


				lblBattlePower.SetText(string.Format("{0:#,##0}", power));
			}
		}

		/// <summary>
		/// Collects skill codes in a fixed order into an array sized to SkillIcons: A2 (or A1 when
		/// A2 is empty), then B through H, skipping empty entries and returning as soon as the
		/// array is full.
		/// </summary>
		string[] GetSkillCode(int CID)
		{
			if (CID <= 0 || null == SkillIcons || SkillIcons.Length == 0)
				return null;
			
			cgt_CharacterSkillInfo c_c_info = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterSkillInfo(CID);
			if (null == c_c_info)
				return null;
			
			
			// Unfilled slots stay null: with three icons, A2 empty, A1 "x", B empty, C "y" and D
			// "z", the result is ["x", "y", "z"], while only "x" and "y" would give ["x", "y",
			// null].
			string[] code = new string[SkillIcons.Length];
			int idx = 0;
			
			
			if (!string.IsNullOrEmpty(c_c_info.SkillA2))
				code[idx++] =  c_c_info.SkillA2;
			else if (!string.IsNullOrEmpty(c_c_info.SkillA1))
				code[idx++] = c_c_info.SkillA1;

			if (code.Length <= idx)
				return code;
			
			
			if (!string.IsNullOrEmpty(c_c_info.SkillB))
				code[idx++] = c_c_info.SkillB;
			
			if (code.Length <= idx)
				return code;
			
			if (!string.IsNullOrEmpty(c_c_info.SkillC))
				code[idx++] = (c_c_info.SkillC);
			
			if (code.Length <= idx)
				return code;
			
			if (!string.IsNullOrEmpty(c_c_info.SkillD))
				code[idx++] = c_c_info.SkillD;
			
			if (code.Length <= idx)
				return code;
			
			if (!string.IsNullOrEmpty(c_c_info.SkillE))
				code[idx++] = c_c_info.SkillE;
			
			if (code.Length <= idx)
				return code;
			
			if (!string.IsNullOrEmpty(c_c_info.SkillF))
				code[idx++] = c_c_info.SkillF;
			
			if (code.Length <= idx)
				return code;
			

			if (!string.IsNullOrEmpty(c_c_info.SkillG))
				code[idx++] = c_c_info.SkillG;
			
			if (code.Length <= idx)
				return code;
			
			
			if (!string.IsNullOrEmpty(c_c_info.SkillH))
				code[idx++] = c_c_info.SkillH;	
			
			if (code.Length <= idx)
				return code;
			
			return code;
		}
	}
}
