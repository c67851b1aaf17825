/*
 * Base loading screen for the frontend, ruin, scenario and tutorial loading scenes. Start keeps
 * the screen awake, resets the bar and step caption, shows a game tip and starts Progressing,
 * which eases the bar toward whatever LoadingValue callers set. FadeStart pushes LoadingValue to 1
 * and shows the CountDown caption. It then fades the panel's alpha to zero and destroys the object
 * through EndLoading, which subclasses may override.
 */
using UnityEngine;
using System.Collections;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHLoadingScene : HHHUDBase
	{
		/// <summary>
		/// Each step maps through StringValue to a localization key shown in lblLoadingStep; None
		/// and StartupPackage share the same key.
		/// </summary>
		public enum eLoadingStep
		{
			[StringValue("SCENE_LOADING_INFO_0")]
			None = 0,
			[StringValue("SCENE_LOADING_INFO_0")]
			StartupPackage,
			[StringValue("SCENE_LOADING_INFO_1")]
			PreloadPackage,
			[StringValue("SCENE_LOADING_INFO_2")]
			LoadLevel,
			[StringValue("SCENE_LOADING_INFO_3")]
			StartBattleZone,
			[StringValue("SCENE_LOADING_INFO_4")]
			RequestStartMatch,
			[StringValue("SCENE_LOADING_INFO_5")]
			DelayedStart,
			[StringValue("SCENE_LOADING_INFO_6")]
			CountDown,
			[StringValue("SCENE_LOADING_INFO_7")]
			PickupItem,
			[StringValue("SCENE_LOADING_INFO_8")]
			ComeBackHome,
			[StringValue("SCENE_LOADING_INFO_9")]
			RepairItem,
			[StringValue("SCENE_LOADING_INFO_10")]
			Resting,
		}

		public const string GAMETIP_LOADING_TEXT = "GAMETIP_LOADING_TEXT_";
		const float ProgressingDuration = 0.6f;

		/// <summary>
		/// Set on enable and cleared on destroy; with several screens it refers to the last one
		/// enabled.
		/// </summary>
		public static HHLoadingScene instance{get; private set;}
		protected float _fadeDurationTime = 0.0f;
		protected float _fadeDeltaTime = 0.0f;
		protected float _cameraSize = 0.0f;
		protected UIPanel Panel;
		public UIProgressBar LoadingProgressBar;
		public HHUILabel lblLoadingStep;
		public HHUILabel lblGameTip;
		/// <summary>
		/// Target fill for the bar in the range 0 to 1; Progressing eases toward it rather than
		/// jumping.
		/// </summary>
		public float LoadingValue = 0.0f;

		eLoadingStep _LoadingStep = eLoadingStep.None;
		public bool bUseFakeProgressBar = true;
		public eLoadingStep LoadingStep
		{
			set
			{
				// The label only refreshes on a change, so setting None while the field is already
				// None, as Start does, leaves the label text as it is.
				if (_LoadingStep != value)
				{
					_LoadingStep = value;

					if (lblLoadingStep != null)
					{
						lblLoadingStep.SetLocalizedText(value.ToStringValue());
					}
				}
			}

			get
			{
				return _LoadingStep;
			}
		}

		void OnEnable()
		{
			instance = this;
		}

		void OnDestroy()
		{
			instance = null;	
		}
		
		protected virtual void Start()
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			Panel = GetComponent<UIPanel>();

			if (LoadingProgressBar != null)
			{
				LoadingProgressBar.value = 0.0f;
			}

			LoadingValue = 0.0f;
			LoadingStep = eLoadingStep.None;

			if (lblGameTip != null)
			{
				lblGameTip.SetLocalizedText(NxSingleton<HHLocalizedTextDataManager>.instance.GetGameTipTextArchetype());
			}

			StartCoroutine(Progressing());
		}

		protected virtual void Update()
		{

		}

		IEnumerator FadeScene()
		{
			yield return new WaitForSeconds(0.5f);

			while (0.0f < _fadeDeltaTime)
			{
				if (Panel != null)
				{
					// Alpha falls from 1 to 0 over the fade time; if Panel is missing the loop
					// stops and loading ends right after the 0.5 s wait.
					Panel.alpha = Mathf.Min(1.0f, _fadeDeltaTime / _fadeDurationTime);
				}
				else
				{
					break;
				}

				_fadeDeltaTime -= Time.deltaTime;
				yield return null;
			}

			EndLoading();
		}

		public virtual void FadeStart(float fadeTime)
		{
			// Fade time is clamped to 0.5 to 2 seconds: FadeStart(3) fades over 2 s,
			// FadeStart(0.1) over 0.5 s.
			_fadeDurationTime = Mathf.Min(2.0f, Mathf.Max(0.5f, fadeTime));
			_fadeDeltaTime = _fadeDurationTime;
			LoadingValue = 1.0f;
			LoadingStep = eLoadingStep.CountDown;
			StartCoroutine(FadeScene());
		}

		protected virtual void EndLoading()
		{
			Destroy(gameObject);			
		}

		protected virtual IEnumerator Progressing()
		{
			if (LoadingProgressBar == null)
			{
				yield break;
			}

			float ProgressingTime = 0.0f;
			float oldValue = LoadingProgressBar.value;
			float targetValue = LoadingValue;

			while (LoadingProgressBar.value < 1.0f)
			{
				// Once the bar has settled on the current target, each loop pass waits an extra
				// frame.
				if (oldValue == LoadingValue)
				{
					yield return null;
				}

				// A new LoadingValue restarts the 0.6 s ease from the bar's current position, e.g.
				// a bar at 0.3 given a new value of 0.8 moves from 0.3 to 0.8 in 0.6 s.
				if (targetValue != LoadingValue)
				{
					oldValue = LoadingProgressBar.value;
					targetValue = LoadingValue;
					ProgressingTime = 0.0f;
				}

				LoadingProgressBar.value = Mathf.Lerp(oldValue, LoadingValue, ProgressingTime / ProgressingDuration);
				
				if (ProgressingDuration <= ProgressingTime)
				{
					oldValue = LoadingValue;
				}
				else
				{
					ProgressingTime = Mathf.Min(ProgressingTime + Time.deltaTime, ProgressingDuration);
				}

				// The coroutine ends only when the bar reaches 1, so some caller must eventually
				// set LoadingValue to 1.
				yield return null;
			}
		}
	}
}
