using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// The background of the pre-frontend screens. It stays over the load of the frontend level
	/// (one at a time) until the lobby is ready, which fades it out (FadeOutBG) and removes it.
	/// </summary>
	public class HHPreFrontendBG : MonoBehaviour
	{
		/// <summary>How long the fade-out takes, in seconds.</summary>
		public float FadeDuration = 0.5f;

		static HHPreFrontendBG _instance;
		public static HHPreFrontendBG instance
		{
			get { return _instance; }
		}

		bool _FadingOut;

		void Awake()
		{
			if (_instance != null && _instance != this)
			{
				Destroy(gameObject);
				return;
			}
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>Fades the background out and destroys it at the end; nothing when there is none.</summary>
		public static void FadeOutBG()
		{
			if (_instance == null || _instance._FadingOut)
			{
				return;
			}
			_instance._FadingOut = true;

			TweenAlpha tween = TweenAlpha.Begin(_instance.gameObject, Mathf.Max(0.01f, _instance.FadeDuration), 0.0f);
			if (tween == null)
			{
				Destroy(_instance.gameObject);
				return;
			}
			tween.SetOnFinished(_instance.OnFadeOutFinished);
		}

		void OnFadeOutFinished()
		{
			Destroy(gameObject);
		}
	}
}
