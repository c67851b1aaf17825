using System;
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
	/// <summary>
	/// The portrait of one squad member in front of the HUD camera: the character's picture, its
	/// grade badge, a health gauge and a skill gauge that fills while the member's manual skill
	/// cools down. A tap (NGUI's OnPress/OnClick messages) orders the member to cast that skill
	/// unless the portrait is disabled. When the member's pawn dies the portrait turns grey and
	/// OnPawnDied is called once with the member's team and 1-based slot; a pawn that comes back
	/// to life turns it back to colour.
	/// </summary>
	public class HHPortraitHelper : HHUIHelperBase
	{
		[SerializeField] private SpriteRenderer sprPortrait;
		[SerializeField] private HHPortraitGradeHelper GradeHelper;
		[SerializeField] private HHGaugeHelper HPGauge;
		[SerializeField] private HHGaugeHelper SkillGauge;
		/// <summary>Shown while the manual skill can be cast.</summary>
		[SerializeField] private GameObject SkillReady;
		/// <summary>How far the badge darkens while the portrait is held down.</summary>
		[SerializeField] private float PressedAmount = 0.5f;

		/// <summary>Called once when the member's pawn dies: (team number, 1-based slot index).</summary>
		public Action<byte, byte> OnPawnDied;

		/// <summary>A disabled portrait ignores taps and shows no ready mark.</summary>
		public bool bDisable;

		private HHAIController Owner;
		private byte SlotIndex;
		private byte TeamNumber;
		// The pawn must have been seen alive once before its absence counts as a death, so a
		// member that has not entered yet (arena) is not taken for dead.
		private bool bSeenAlive;
		private bool bDied;

		public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera, Texture2D texPortrait, HHAIController Owner, HHSpriteAssets GradeSpriteCollections)
		{
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;
			this.Owner = Owner;

			SlotIndex = (Owner != null) ? Owner.GetSlotIndex() : (byte)0;
			TeamNumber = (Owner != null && Owner.GetTeamNum() != 255) ? Owner.GetTeamNum() : (byte)0;
			bSeenAlive = false;
			bDied = false;

			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			localPosition = Vector3.forward;
			cachedTransform.localPosition = localPosition;

			SetPortrait(texPortrait);
			SetGrade(GradeSpriteCollections, (Owner != null) ? Owner.GetCharacterGrade() : 0);

			if (HPGauge != null)
			{
				HPGauge.Init(GRI, GetHealth);
			}
			if (SkillGauge != null)
			{
				SkillGauge.Init(GRI, GetSkillCharge);
			}
			if (SkillReady != null)
			{
				SkillReady.SetActive(false);
			}

			// Places it by its own alignment so defaultPosition is known right after Init.
			UpdateLocation();
		}

		/// <summary>The member's 1-based squad slot (0 before Init).</summary>
		public byte GetSlotIndex()
		{
			return SlotIndex;
		}

		/// <summary>True once a squad member has been given to the portrait and still exists.</summary>
		public bool IsValid()
		{
			return Owner != null;
		}

		void Update()
		{
			// Not given a member yet. A member destroyed after Init still counts as dead below.
			if (GRI == null || ReferenceEquals(Owner, null))
			{
				return;
			}

			if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
			{
				gameObject.SetActive(false);
				return;
			}

			// The owner's team can be set after Init, so it is read again while it lives.
			byte team = (Owner != null) ? Owner.GetTeamNum() : (byte)255;
			if (team != 255)
			{
				TeamNumber = team;
			}

			if (IsPawnAlive())
			{
				bSeenAlive = true;
				if (bDied)
				{
					bDied = false;
					Grayscale(false);
				}
			}
			else if (bSeenAlive && !bDied)
			{
				bDied = true;
				Grayscale(true);
				if (OnPawnDied != null)
				{
					OnPawnDied(TeamNumber, SlotIndex);
				}
			}

			if (SkillReady != null)
			{
				bool bReady = !bDisable && !bDied && CanSpellManualSkill();
				if (SkillReady.activeSelf != bReady)
				{
					SkillReady.SetActive(bReady);
				}
			}
		}

		// NGUI's press message: darkens the badge while held.
		void OnPress(bool isPressed)
		{
			if (GradeHelper != null)
			{
				GradeHelper.OnPressed(isPressed && !bDisable && !bDied ? PressedAmount : 0f);
			}
		}

		// NGUI's click message: the player orders the member to cast its manual skill.
		void OnClick()
		{
			if (GradeHelper != null)
			{
				GradeHelper.OnPressed(0f);
			}

			if (bDisable || bDied || Owner == null || GRI == null || !GRI.bMatchHasBegun || GRI.bMatchIsOver)
			{
				return;
			}

			HHSkillInventory skill = Owner.GetManualSkill();
			if (skill != null && skill.SimpleCanSpellSkill())
			{
				Owner.TrySpellSkill(skill, true);
			}
		}

		private bool IsPawnAlive()
		{
			if (Owner == null)
			{
				return false;
			}
			HHGamePawn pawn = Owner.myGamePawn;
			return pawn != null && !pawn.bDeleteMe && pawn.Health > 0;
		}

		private bool CanSpellManualSkill()
		{
			HHSkillInventory skill = (Owner != null) ? Owner.GetManualSkill() : null;
			return skill != null && skill.SimpleCanSpellSkill();
		}

		private float GetHealth()
		{
			if (Owner == null || Owner.myPRI == null || Owner.myPRI.Health <= 0 || Owner.myPRI.HealthMax <= 0)
			{
				return 0f;
			}
			return (float)Owner.myPRI.Health / (float)Owner.myPRI.HealthMax;
		}

		// 1 when the manual skill is ready, rising from 0 as its cooldown runs out.
		private float GetSkillCharge()
		{
			if (Owner == null)
			{
				return 0f;
			}
			HHSkillInventory skill = Owner.GetManualSkill();
			if (skill == null)
			{
				return 0f;
			}
			if (skill.CoolTime <= 0f)
			{
				return 1f;
			}
			return Mathf.Clamp01(1f - skill.remainedTime / skill.CoolTime);
		}

		private void SetPortrait(Texture2D texPortrait)
		{
			if (sprPortrait == null)
			{
				return;
			}
			sprPortrait.sprite = (texPortrait != null)
				? Sprite.Create(texPortrait, new Rect(0f, 0f, texPortrait.width, texPortrait.height), new Vector2(0.5f, 0.5f))
				: null;
			sprPortrait.color = Color.white;
		}

		// Grades start at 1 (Common), so grade n shows sprite n - 1.
		private void SetGrade(HHSpriteAssets GradeSpriteCollections, int grade)
		{
			if (GradeHelper == null)
			{
				GradeHelper = GetComponentInChildren<HHPortraitGradeHelper>(true);
			}
			if (GradeHelper == null || GradeSpriteCollections == null || GradeSpriteCollections.SpriteCollection == null || GradeSpriteCollections.SpriteCollection.Length == 0)
			{
				return;
			}
			int index = Mathf.Clamp(grade - 1, 0, GradeSpriteCollections.SpriteCollection.Length - 1);
			Sprite sprGrade = GradeSpriteCollections.SpriteCollection[index];
			if (sprGrade != null)
			{
				GradeHelper.Init(sprGrade);
			}
		}

		private void Grayscale(bool bGrayscaled)
		{
			if (GradeHelper != null)
			{
				GradeHelper.Grayscale(bGrayscaled);
				GradeHelper.OnPressed(0f);
			}
			if (sprPortrait != null)
			{
				sprPortrait.color = bGrayscaled ? HHTeamHUD.GrayColor : Color.white;
			}
		}
	}
}
