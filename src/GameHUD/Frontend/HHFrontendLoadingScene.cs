/*
 * Keeps a loading screen alive across scene loads, shows a randomly chosen background texture, and
 * drives a time-based progress bar toward LoadingValue while cycling loading-step captions. The
 * overridden Progressing holds the bar at 0.9 until LoadingValue becomes 1, which FadeStart in the
 * base class sets. Once the bar reaches 1 it fades the object out and destroys it, restoring the
 * sleep timeout that the base Start disabled.
 */
using UnityEngine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHFrontendLoadingScene : HHLoadingScene
	{
		public UITexture LoadingUITexture;
		public Texture[] LoadingTextures;

		void Awake()
		{
			DontDestroyOnLoad(this);
		}

		protected override void Start()
		{
			if (LoadingTextures != null && LoadingTextures.Length > 0 && LoadingUITexture != null)
			{
				// The integer Random.Range excludes its upper bound, so the index always lies
				// inside LoadingTextures.
				int value = Random.Range(0, LoadingTextures.Length);

				LoadingUITexture.mainTexture = LoadingTextures[value];
			}

			base.Start();
		}

		private void Disabled()
		{
			TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, 0.3f, 0.0f);
			
			if (tweenAlpha == null)
			{
				// Without a tween, cleanup runs at once so the object is still destroyed.
				this.OnFinished();
				
				return;
			}
			
			tweenAlpha.PlayForward();
			tweenAlpha.onFinished.Add(new EventDelegate(this, "OnFinished"));
		}

		public void OnFinished()
		{
			HHPlayerSetting.instance.ResetSleepTimeout();

			Destroy(gameObject);
		}

		protected override System.Collections.IEnumerator Progressing()
		{
			if (LoadingProgressBar == null)
			{
				yield break;
			}

			// Elapsed time is capped at duration minus 0.2 (1.8 of 2 seconds) unless the target is
			// exactly 1, which limits the bar to 0.9 before that.
			float fakeProgressingDuration = 2;
			float ProgressingTime = 0.0f;
			LoadingValue = 0.9f;
			float targetValue = 0.0f;

			bool isDelay = false;
			eLoadingStep loadingStep = eLoadingStep.PickupItem;

			if (lblLoadingStep != null)
			{
				lblLoadingStep.SetLocalizedText(loadingStep.ToStringValue());
			}

			while (LoadingProgressBar.value < 1.0f)
			{
				if (targetValue == LoadingProgressBar.value)
				{
					yield return null;
				}

				if (LoadingValue != targetValue)
				{
					targetValue = LoadingValue;
				}

				float value = Mathf.Clamp(ProgressingTime / fakeProgressingDuration, 0.0f, targetValue);
				LoadingProgressBar.value = value;

				if (targetValue != value)
				{
					if (targetValue != 1.0f)
					{
						ProgressingTime = Mathf.Min(ProgressingTime + Time.deltaTime, fakeProgressingDuration - 0.2f);
					}
					else
					{
						ProgressingTime = Mathf.Min(ProgressingTime + Time.deltaTime, fakeProgressingDuration);
					}
				}

				// The caption changes when the bar's tenths digit is 0, 3, 6 or 9, and isDelay
				// blocks repeats until the digit reaches 1, 4 or 7. Steps run from PickupItem to
				// Resting and then stay on Resting.
				if ((int)(value * 10) % 3 == 0 && !isDelay)
				{
					if (lblLoadingStep != null)
					{
						lblLoadingStep.SetLocalizedText(loadingStep.ToStringValue());
					}

					loadingStep += 1;

					if ((int)loadingStep > 11)
					{
						loadingStep = eLoadingStep.Resting;
					}

					isDelay = true;

					yield return new WaitForSeconds(0.15f);
				}
				else if ((int)(value * 10) % 3 == 1 && isDelay)
				{
					isDelay = false;
				}

				yield return null;
			}

			this.Disabled();
		}
	}
}
