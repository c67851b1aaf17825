/*
 * Plays the result popup after a crest reinforce, form change or combine. The caller fills the
 * static CrestItemInfo, originalCrestItemInfo and PopupType before Start runs. Start is a
 * coroutine: it destroys the popup if no crest was set, plays the hammering effect HammeringCount
 * times, then starts the crest reveal and its sound. It then fills the title, name, description,
 * icon, frame and grade one frame apart. For a reinforce with a known previous crest it slides the
 * experience bar from the old level to the new one. OnDestroy clears the statics.
 */
using UnityEngine;
using System.Collections;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.AssetBundleHelper;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHCrestPopup : HHPopupBase
	{
		/// <summary>
		/// None is the value OnDestroy writes back. In LoadSound, any type other than Reinforce or
		/// Combine gets the form-change sound.
		/// </summary>
		public enum eCrestPopupType
		{
			None = 0,
			Reinforce = 1,
			ChangeForm = 2,
			Combine = 3,
		}
		
		#region Member field

		private const string HammeringSFXSoundPath = "Sounds.Sounds.SFX_UI_Hammering";
		private const string CrestReinforceSFXSoundPath = "Sounds.Sounds.SFX_UI_Crest_Reinforce";
		private const string CrestCombineSFXSoundPath = "Sounds.Sounds.SFX_UI_Crest_Combine";
		private const string CrestFormChangeSFXSoundPath = "Sounds.Sounds.SFX_UI_Crest_Transform";
		/// <summary>
		/// Seconds the bar takes to slide from the old value to the new one. ExpUpdateTime divided
		/// by this is the Lerp factor.
		/// </summary>
		private const float ExpUpdateDuration = 1f;

		public HHSpineEmitter sfxHammering;
		public HHSpineEmitter sfxCrestView;
		public GameObject particleEmitterRoot;
		public GameObject InfoRoot;
		public HHUILabel lblTitle;
		public HHUILabel lblName;
		public HHUILabel lblDescription;
		public UITexture Icon;
		public UISprite Frame;
		public Transform GradeRoot;
		public GameObject ReinforceRoot;
		public HHUILabel lblEnchantLv;
		public HHUILabel lblEnchantLvMax;
		public UIProgressBar ExpGauge;
		public UILabel lblExpValue;
		public float ReinforceDescriptionPos;

		/// <summary>
		/// Shared static state, set before Start runs, read by Start and LoadSound, and cleared in
		/// OnDestroy. originalCrestItemInfo holds the crest as it was before the upgrade and may
		/// stay null.
		/// </summary>
		public static HHCrestItemInfo CrestItemInfo = null;
		public static HHCrestItemInfo originalCrestItemInfo = null;
		public static eCrestPopupType PopupType = eCrestPopupType.None;
		private bool isHammeringComplete = false;
		[SerializeField]
		private int HammeringCount = 2;
		private float ExpUpdateTime = 0f;		// 경험치바 슬라이딩 타임

		#endregion

		#region Engine Method

		void Awake()
		{			
			if( HudCtrl as HHFrontendController != null ) {				
				(HudCtrl as HHFrontendController).OpenedPopupList.Add( gameObject, true );
			}

			// Starts loading the hammering sound before Start plays the hammer effect.
			if(NxSoundAssetManager.instance != null) {
				NxSoundAssetManager.instance.LoadSoundAsset(HammeringSFXSoundPath);
			}
		}		

		IEnumerator Start()
		{
			if( CrestItemInfo == null ) {
				Destroy(gameObject);
				yield break;
			}
			
			sfxHammering.gameObject.SetActive(true);
			sfxHammering.PlayAnimation(0, "Effect", false);
			// HammeringAnimEndNotify replays the effect until the count runs out, then sets
			// isHammeringComplete, which the loop below polls every frame.
			sfxHammering.AddSystemFinishedEvent(HammeringAnimEndNotify);
			
			while(!isHammeringComplete) yield return null;
			
			// Runs alongside this coroutine, so the reveal does not wait for the sound to load.
			StartCoroutine( LoadSound() );

			sfxCrestView.gameObject.SetActive(true);
			sfxCrestView.PlayAnimation(0, "Start", false);
			// When the start animation ends, AnimEndNotify switches to the looping animation and
			// shows the particles and InfoRoot.
			sfxCrestView.AddSystemFinishedEvent(AnimEndNotify);

			switch( PopupType) {
			case eCrestPopupType.Reinforce:	lblTitle.SetLocalizedText("REINFORCE_SUCCESS"); break;
			case eCrestPopupType.ChangeForm:	lblTitle.SetLocalizedText("FORM_CHANGE_SUCCESS"); break;
			case eCrestPopupType.Combine:	lblTitle.SetLocalizedText("CONBINE_SUCCESS"); break;
			}

			// Each UI step below runs on its own frame.
			yield return null;
			lblName.text = HHGameHUDHelper.GetCrestFormName( CrestItemInfo );
			
			yield return null;
			lblDescription.text = HHGameHUDHelper.GetCrestItemDescription( CrestItemInfo );
			
			yield return null;
			NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon( CrestItemInfo, ref Icon );
			
			yield return null;
			// The grade is written with two digits, so grade 3 gives the sprite CrestFrame03.
			// Grade icons are drawn one depth above the crest icon.
			Frame.spriteName = string.Format("CrestFrame{0:00}", CrestItemInfo.ItemGrade );
			HHGameHUDHelper.SetGradeIcon( GradeRoot, CrestItemInfo.ItemGrade, Icon.depth+1 );

			yield return null;
			ReinforceRoot.SetActive(true);
			lblDescription.transform.localPosition = Vector3.up * ReinforceDescriptionPos;
			// The bar first shows the pre-upgrade crest when it is known, otherwise the current
			// crest.
			int level = originalCrestItemInfo == null? CrestItemInfo.EnchantLv : originalCrestItemInfo.EnchantLv;
			lblEnchantLv.text = level.ToString();
			cgt_CrestEnchantInfo data = ArchetypeDataMgr.GetCrestEnchantInfo(CrestItemInfo.StatType, CrestItemInfo.ItemGrade, level+1);
			if( data != null ) {
				// Progress within level+1 is the accumulated points minus the point where that
				// level's bar starts, which is its accumulate total minus its own width. For
				// example, EnchantAccumulatePoint 300, EnchantMaxPoint 100 and 250 owned points
				// give 50/100: a half bar labelled 50%. The clamp keeps the value within 0..1.
				float curExp = (originalCrestItemInfo == null? CrestItemInfo.EnchantAccumulatePoint : originalCrestItemInfo.EnchantAccumulatePoint) - (data.EnchantAccumulatePoint - data.EnchantMaxPoint);
				ExpGauge.value = Mathf.Max(0, Mathf.Min(1, curExp / data.EnchantMaxPoint));
				lblExpValue.text = string.Format("{0:#,##0}%", (int)(ExpGauge.value*100) );
			}
			else {
				// With no enchant data for the next level, the bar shows empty.
				ExpGauge.value = 0f;
				lblExpValue.text = string.Format("{0:#,##0}%", 0);
			}

			if( PopupType == eCrestPopupType.Reinforce && originalCrestItemInfo != null ) {
				int CrestReinforce_MaxLevel = 30;
				// The level cap is 30 unless fixed game data supplies CrestReinforce_MaxLevel.
				cgt_GameFixedData tempData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("CrestReinforce_MaxLevel");
				if( tempData != null ) {
					CrestReinforce_MaxLevel = tempData.IntValue;
				}

				float curValue = 0f;				
				data = ArchetypeDataMgr.GetCrestEnchantInfo(CrestItemInfo.StatType, CrestItemInfo.ItemGrade, level+1);
				if( data != null ) {
					float curExp = originalCrestItemInfo.EnchantAccumulatePoint - (data.EnchantAccumulatePoint - data.EnchantMaxPoint);
					curValue = Mathf.Max(0, Mathf.Min(1, curExp / data.EnchantMaxPoint));
				}
				// targetValue is the whole levels gained plus the fraction into the new level. For
				// example, going from level 3 at 0.5 to level 5 at 0.25 slides from 0.5 to 2.25.
				// At or above the cap, the target is levels gained plus one, a whole number.
				float targetValue = 0f;
				if( CrestReinforce_MaxLevel <= CrestItemInfo.EnchantLv ) {
					targetValue = CrestItemInfo.EnchantLv - level +1;
				}
				else {
					data = ArchetypeDataMgr.GetCrestEnchantInfo(CrestItemInfo.StatType, CrestItemInfo.ItemGrade, CrestItemInfo.EnchantLv+1);
					if( data != null ) {
						float curExp = CrestItemInfo.EnchantAccumulatePoint - (data.EnchantAccumulatePoint - data.EnchantMaxPoint);
						targetValue = Mathf.Max(0, Mathf.Min(1, curExp / data.EnchantMaxPoint));
						targetValue += (CrestItemInfo.EnchantLv - level);
					}
				}
				ExpGauge.value = curValue;
				// Waits a single frame when InfoRoot is still hidden, before the slide starts.
				if(!InfoRoot.activeSelf) yield return null;

				float value = curValue;
				// Mathf.Lerp clamps its factor at 1, so after ExpUpdateDuration seconds newValue
				// equals targetValue exactly and the branch below ends the coroutine.
				while( value != targetValue ) {
					ExpUpdateTime += Time.deltaTime;
					float newValue = Mathf.Lerp(curValue, targetValue, ExpUpdateTime/ExpUpdateDuration);				
					if( newValue == targetValue ) {
						// The last frame shows a full bar at the cap, otherwise the fraction into
						// the new level, together with the real enchant level.
						newValue = (CrestItemInfo.EnchantLv >= CrestReinforce_MaxLevel) ? 1f : (newValue%1f);
						ExpGauge.value = newValue;
						lblEnchantLv.text = CrestItemInfo.EnchantLv.ToString();
						lblExpValue.text = string.Format("{0:#,##0}%", (int)(newValue*100) );
						yield break;
					}
					else {
						// Only the fractional part is drawn, so the bar wraps to empty at each
						// level crossed. In the example, 1.6 shows 60% at level 3 + (1 - 0) = 4.
						ExpGauge.value = newValue%1f;
						lblExpValue.text = string.Format("{0:#,##0}%", (int)((newValue%1f)*100) );
				
						int addLevel = (int)newValue - (int)curValue;
						if( targetValue >= 1 && addLevel != 0) {
							lblEnchantLv.text = (level + addLevel).ToString();
						}
					}
					value = newValue;
					yield return null;
				}
			}

            // Not reached after the reinforce slide, which ends with yield break.
            HHGameAnalyticsHelper.LogScreen(string.Format("{0}({1})", GetType().Name, PopupType.ToString()));
		}

		IEnumerator LoadSound()
		{
			// Skipped entirely when the SFX volume is zero.
			if(HHPlayerSetting.instance.VolumeSFX == 0) yield break;

			AudioClip audioClip = null;
			string curTypePath = PopupType == eCrestPopupType.Reinforce ? CrestReinforceSFXSoundPath : PopupType == eCrestPopupType.Combine ? CrestCombineSFXSoundPath : CrestFormChangeSFXSoundPath;
			NxSoundAssetManager SoundAssetManager = NxSoundAssetManager.instance;
			if(SoundAssetManager != null) {
				// A clip that is not cached is requested, then the manager's completion flag is
				// polled each frame before the clip is looked up again. A clip that is still
				// missing plays nothing.
				audioClip = SoundAssetManager.asset(curTypePath);
				if(audioClip == null) {
					SoundAssetManager.LoadSoundAsset(curTypePath);
					while(!SoundAssetManager.IsLoadSoundCompleted) yield return null;
					audioClip = SoundAssetManager.asset(curTypePath);
				}
			}

			if(audioClip != null) {
				NGUITools.PlaySound(audioClip, HHPlayerSetting.instance.VolumeSFX);
			}
		}

		protected void OnDestroy()
		{
			if( HudCtrl as HHFrontendController != null ) {
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed( gameObject );
			}

			// With the statics cleared, a popup opened without new data destroys itself in Start.
			CrestItemInfo = null;
			originalCrestItemInfo = null;
			PopupType = eCrestPopupType.None;
		}
		#endregion

		#region private Method
		private void HammeringAnimEndNotify(NxEmitterBase thisEmitter)
		{
			HammeringCount--;
			if(HammeringCount <= 0) isHammeringComplete = true;
			else sfxHammering.PlayAnimation(0, "Effect", false);
		}

		private void AnimEndNotify(NxEmitterBase thisEmitter)
		{
			// Unsubscribes so this handler runs only for the end of the start animation.
			sfxCrestView.RemoveSystemFinishedEvent(AnimEndNotify);
			sfxCrestView.PlayAnimation(0, "Loop", true);
			particleEmitterRoot.SetActive(true);
			InfoRoot.SetActive(true);
		}
		#endregion

		#region public Method
		public void OnClicked_Exit()
		{
			Destroy( gameObject );
		}
		#endregion
	}
}
