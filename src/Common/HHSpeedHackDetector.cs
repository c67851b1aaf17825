/*
 * Wraps the anti-cheat speed hack detector in a singleton that starts it once, hides its
 * GameObject and keeps it across scene loads. When the detector reports a hit, the callback sets a
 * flag and hands the event to the current game HUD. The detector reference is fetched lazily
 * through the SpeedHackDetector property. OnApplicationQuit stops it, destroys its object and
 * clears the cached reference.
 */
using UnityEngine;
using CodeStage.AntiCheat.Detectors;
using Telnolor.Helper;
using Telnolor.HiddenHeart.GameHUD;

namespace Telnolor.HiddenHeart.Common
{
	public class HHSpeedHackDetector : Singleton<HHSpeedHackDetector>
	{
		private SpeedHackDetector _SpeedHackDetector;
		private bool _SpeedHackDetected = false;

		/// <summary>
		/// Caches the detector instance on first access, so later calls reuse it until
		/// OnApplicationQuit sets the field back to null.
		/// </summary>
		public SpeedHackDetector SpeedHackDetector
		{
			get{
				if(null == _SpeedHackDetector){
					_SpeedHackDetector = SpeedHackDetector.Instance;
				}
				return _SpeedHackDetector;
			}
		}

		public bool SpeedHackEdtected
		{
			get{ return _SpeedHackDetected; }
		}

		public void StartSpeedHackDetector()
		{
			// Skipping when already running keeps repeated calls from registering the callback a
			// second time.
			if(false == SpeedHackDetector.isRunning)
			{
				GameObject go = SpeedHackDetector.gameObject;
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				// The object is kept across scene loads except in the editor outside play mode,
				// where the empty branch skips DontDestroyOnLoad.
				if(true == Application.isEditor && false == Application.isPlaying){ //Assembly Reaload
				}else{
					UnityEngine.Object.DontDestroyOnLoad(go);
				}
				
				SpeedHackDetector.StartDetection(
					new System.Action(OnSpeedHackDetected)
					);
			}
		}
		
		public void OnSpeedHackDetected()
		{
			// Nothing in this class resets the flag, so it stays true for the rest of the session.
			_SpeedHackDetected = true;

			if(null != HHGameHUDControllerBase.instance)
			{
				HHGameHUDControllerBase.instance.CheatDetectedProcess();
			}
		}

		public void OnApplicationQuit()
		{
			if(null != _SpeedHackDetector)
			{
				SpeedHackDetector.StopDetection();
				MonoBehaviour.Destroy(_SpeedHackDetector.gameObject);
				_SpeedHackDetector = null;
			}
		}
	}

}
