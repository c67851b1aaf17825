/*
 * Shows a loading screen featuring the premium character. After the base setup, Start fills any
 * unassigned label, sprite and texture references by breadth-first name search under this object,
 * and searches for the status and skill widgets under a "StatusContainer" child. SetupPremiumGacha
 * then reads the premium info and shows name, grades, category, class, background, up to four
 * skill icons and attack speed from the character archetype, or placeholders when none exists.
 * Level, stats and the full-shot picture are filled either way. SetCharacterInfoGrade rebuilds the
 * grade icons as centred prefab copies.
 */
using UnityEngine;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHRuinLoadingScene : HHLoadingScene
	{
	
		/// <summary>
		/// Cloned once per grade point; it needs UIWidget and UISprite components.
		/// </summary>
		public GameObject GradeIconPrefab;
		public HHUILabel lblPremiumCharName;
		public Transform RankIcons;
		public UISprite sprCharacterCategory;
		public HHUILabel lblCharacterCategory;
		public UITexture texFullShot;
		public HHUILabel lblLevel;
		public HHUILabel lblAttackPower;
		public HHUILabel lblDefencePower;
		public HHUILabel lblHealthPower;
		public HHUILabel lblAttackSpeed;
		public UITexture Skill0;
		public UITexture Skill1;
		public UITexture Skill2;
		public UITexture Skill3;
		public UISprite sprBackground;
		
		protected override void Start()
		{
			base.Start();

			Transform tr = null;

			if (lblPremiumCharName == null)
			{
				tr = transform.FindObjectByNameBFS("lblPremiumCharName");
				if (tr != null)
				{
					lblPremiumCharName = tr.GetComponent<HHUILabel>();
				}
			}

			if (RankIcons == null)
			{
				RankIcons = transform.FindObjectByNameBFS("RankIcons");
			}

			if (null == sprCharacterCategory)
			{
				tr = transform.FindObjectByNameBFS("sprCharacterCategory");
				if (tr != null)
				{
					sprCharacterCategory = tr.GetComponent<UISprite>();
				}
			}
			if (null == lblCharacterCategory)
			{
				tr = transform.FindObjectByNameBFS("lblCharacterCategory");
				if (tr != null)
				{
					lblCharacterCategory = tr.GetComponent<HHUILabel>();
				}
			}

			// The status and skill widgets are only looked up beneath this child; without it they
			// stay unassigned unless set in the inspector.
			tr = transform.FindObjectByNameBFS("StatusContainer");
			if (tr != null)
			{
				if (lblLevel == null)
				{
					Transform child = tr.FindObjectByNameBFS("lblLevel");
					if (child != null)
					{
						lblLevel = child.GetComponent<HHUILabel>();
					}
				}

				if (lblAttackPower == null)
				{
					Transform child = tr.FindObjectByNameBFS("lblAttackPower");
					if (child != null)
					{
						lblAttackPower = child.GetComponent<HHUILabel>();
					}
				}

				if (lblDefencePower == null)
				{
					Transform child = tr.FindObjectByNameBFS("lblDefencePower");
					if (child != null)
					{
						lblDefencePower = child.GetComponent<HHUILabel>();
					}
				}

				if (lblHealthPower == null)
				{
					Transform child = tr.FindObjectByNameBFS("lblHealthPower");
					if (child != null)
					{
						lblHealthPower = child.GetComponent<HHUILabel>();
					}
				}

				if (lblAttackSpeed == null)
				{
					Transform child = tr.FindObjectByNameBFS("lblAttackSpeed");
					if (child != null)
					{
						lblAttackSpeed = child.GetComponent<HHUILabel>();
					}
				}

				if (Skill0 == null)
				{
					Transform child = tr.FindObjectByNameBFS("Skill0");
					if (child != null)
					{
						Skill0 = child.GetComponentInChildren<UITexture>();
					}
				}

				if (Skill1 == null)
				{
					Transform child = tr.FindObjectByNameBFS("Skill1");
					if (child != null)
					{
						Skill1 = child.GetComponentInChildren<UITexture>();
					}
				}

				if (Skill2 == null)
				{
					Transform child = tr.FindObjectByNameBFS("Skill2");
					if (child != null)
					{
						Skill2 = child.GetComponentInChildren<UITexture>();
					}
				}

				if (Skill3 == null)
				{
					Transform child = tr.FindObjectByNameBFS("Skill3");
					if (child != null)
					{
						Skill3 = child.GetComponentInChildren<UITexture>();
					}
				}

				if (	null == texFullShot)
				{
					// tr is overwritten here, so this lookup must stay last among the
					// StatusContainer searches.
					tr = tr.FindObjectByNameBFS("texFullShot");
					if (tr != null)
					{
						texFullShot = tr.GetComponent<UITexture>();
					}
				}
			}

			if (null == sprBackground)
			{
				tr = transform.FindObjectByNameBFS("Background");
				if (tr != null)
				{
					sprBackground = tr.GetComponent<UISprite>();
				}
			}

			SetupPremiumGacha();
		}
		
		void SetupPremiumGacha()
		{
			cgt_PremiumCharInfo PremiumCharInfo = NxSingleton<HHArchetypeDataManager>.instance.GetPremiumCharInfo();
			// Without premium info nothing changes, leaving the prefab's default texts.
			if (PremiumCharInfo == null)
			{
				return;
			}

			HHGameHUDHelper HUDHelper = NxSingleton<HHGameHUDHelper>.instance;

			HHCharacterInfoArchetype dataArc = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(PremiumCharInfo.CID);
			
			if (dataArc != null)
			{
				if (lblPremiumCharName != null)
				{
					lblPremiumCharName.SetText(NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(dataArc.CID));
				}
				if (RankIcons != null)
				{
					SetCharacterInfoGrade(RankIcons, dataArc.Grade, 0);
				}
				if (sprCharacterCategory != null)
				{
					sprCharacterCategory.spriteName = string.Format("CharType_{0}", dataArc.GetCharacterCategory.ToString());
				}
				if (lblCharacterCategory != null)
				{
					lblCharacterCategory.SetLocalizedText(string.Format("CLASS_{0}", dataArc.GetCharacterClass.ToString()));
				}
				if (sprBackground != null)
				{
					// A white tint shows the category background as is, unlike the black tint in
					// the unknown-character branch.
					sprBackground.spriteName = string.Format("Loading_BG_{0}", dataArc.GetCharacterCategory.ToString());sprBackground.color = Color.white;
				}
				
				UITexture[] textures = { Skill0, Skill1, Skill2, Skill3 };

				// Only four skill slots exist, so extra default inventory entries are ignored and
				// a shorter inventory leaves the later icons untouched.
				int count = Mathf.Min(4, dataArc.DefaultInventory.Length);

				for (int i = 0 ; i < count ; ++i)
				{
					HHSkillInventoryArchetype skillArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetSkillInfo(dataArc.DefaultInventory[i]);

					if (skillArchetype != null && textures[i] != null)
					{
						HUDHelper.SetSkill(skillArchetype.Icon, ref textures[i]);
					}
				}


				if (lblAttackSpeed != null)
				{
					lblAttackSpeed.SetLocalizedText(NxSingleton<HHArchetypeDataManager>.instance.GetAttackSpeedLocalizedTextKey(PremiumCharInfo.CID));
				}
			}
			else
			{
				// Fallback when the character ID has no archetype: grade 1, no category sprite,
				// and the "UNKNOWN" text for class and attack speed.
				HHLocalizedTextArchetype unknown = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("UNKNOWN");

				if (lblPremiumCharName != null)
				{
					lblPremiumCharName.SetText(PremiumCharInfo.HumanReadableText);
				}
				if (RankIcons != null)
				{
					SetCharacterInfoGrade(RankIcons, 1, 0);
				}
				if (sprCharacterCategory != null)
				{
					sprCharacterCategory.spriteName = string.Empty;
				}
				if (lblCharacterCategory != null)
				{
					lblCharacterCategory.SetLocalizedText(unknown);
				}
				if (sprBackground != null)
				{
					sprBackground.spriteName = string.Format("Loading_BG_{0}", CharacterCategory.FigurePurser.ToString());sprBackground.color = Color.black;
				}
				if (lblAttackSpeed != null)
				{
					lblAttackSpeed.SetLocalizedText(unknown);
				}
			}
			
			if (texFullShot != null)
			{
				HUDHelper.SetPicture(PremiumCharInfo.CID, ref texFullShot);
			}

			if (lblLevel != null)
			{
				// Level shows MaxLevel minus 5 plus a fixed 5, e.g. MaxLevel 60 gives "Lv. 55 +
				// 5".
				lblLevel.SetText(string.Format("Lv. {0} + {1}", PremiumCharInfo.MaxLevel - 5, 5));
			}
			if (lblHealthPower != null)
			{
				// "#,##0" adds group separators and drops decimals, e.g. 12345 shows as "12,345"
				// with the current culture's separator.
				lblHealthPower.SetText(string.Format("{0:#,##0}", PremiumCharInfo.MaxHP));
			}
			if (lblAttackPower != null)
			{
				lblAttackPower.SetText(string.Format("{0:#,##0}", PremiumCharInfo.MaxAttack));
			}
			if (lblDefencePower != null)
			{
				lblDefencePower.SetText(string.Format("{0} / {1}", PremiumCharInfo.MaxPhysicalDefence, PremiumCharInfo.MaxMagicalDefence));
			}
		}

		/// <summary>
		/// Clears root, then lays the grade icons out in one row centred on root, squeezing the
		/// spacing when the row would exceed the width of root's BoxCollider.
		/// </summary>
		void SetCharacterInfoGrade(Transform root, int grade, int depth)
		{
			if (root == null || GradeIconPrefab == null)
			{
				return;
			}

			// Destroy takes effect at the end of the frame, so the child count taken here stays
			// valid while iterating.
			for (int index = 0, max = root.childCount ; index < max ; ++index)
			{
				Destroy(root.GetChild(index).gameObject);
			}

			if (grade == 0)
			{
				return;
			}

			// Spacing is 80% of the icon width, so icons overlap, and move is half the row span,
			// which centres the row: width 40 and grade 3 give spacing 32, move 32 and positions
			// -32, 0, 32.
			float diff = GradeIconPrefab.GetComponent<UIWidget>().width * 0.8f;
			float move = diff * (grade - 1) * 0.5f;
			
			
			// maxHalf is the room left for icon centres; with a 100-wide collider, width 40 and
			// grade 5, a move of 64 exceeds 30, so move becomes 30 and spacing 15, giving
			// positions -30 to 30.
			float maxHalf = root.GetComponent<BoxCollider>().size.x - GradeIconPrefab.GetComponent<UIWidget>().width;
			if (move > maxHalf * 0.5f)
			{
				move = maxHalf * 0.5f;
				diff = maxHalf / (grade - 1);
			}
			
			for (int i = 0; i < grade; i++) {
				var obj = NGUITools.AddChild (root.gameObject, GradeIconPrefab);
				obj.name = string.Format ("Grade_{0}", i + 1);
				obj.transform.localPosition = Vector3.left * move;
				move -= diff;
				
				UISprite visual_obj = obj.GetComponent<UISprite> ();
				// Depth 0 keeps the prefab's own sprite depth; this class always passes 0.
				if (depth != 0) {
					visual_obj.depth = depth + 1;
				}
			}			
		}
	}
}
