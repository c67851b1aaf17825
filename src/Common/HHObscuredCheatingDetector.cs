/*
 * Wraps the anti-cheat library's obscured-value detector in a singleton.
 * StartObscuredCheatingDetector starts detection at most once. OnObscuredCheatingDetected records
 * a hit and passes it to the HUD if one exists. OnApplicationQuit stops the detector and destroys
 * its object. The detector is fetched lazily through the property and cached in a field.
 */
using System;
using UnityEngine;

using Telnolor.Helper;
using Telnolor.Core;

using Telnolor.HiddenHeart.GameHUD;

using CodeStage.AntiCheat.Detectors;

namespace Telnolor.HiddenHeart.Common
{
    public class HHObscuredCheatingDetector : Singleton<HHObscuredCheatingDetector>
    {
        private CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector _ObscuredCheatingDetector;
        private bool _ObscuredCheatingDetected = false;

        public ObscuredCheatingDetector ObscuredCheatingDetector
        {
            get {
                // The first read caches the library's Instance, and later reads reuse the cached
                // field.
                if (_ObscuredCheatingDetector == null)
                    _ObscuredCheatingDetector = ObscuredCheatingDetector.Instance;
                return _ObscuredCheatingDetector;
            }
        }
        public bool ObscuredCheatingDetected
        {
            get { return _ObscuredCheatingDetected; }
        }

        public void StartObscuredCheatingDetector()
        {
            // Checking isRunning keeps repeated calls from starting a second detection.
            if (CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector.isRunning == false)
            {
                GameObject gameObject = ObscuredCheatingDetector.gameObject;
                gameObject.hideFlags = HideFlags.HideAndDontSave;
                // DontDestroyOnLoad is only valid in play mode, so it is skipped while the editor
                // is not playing.
                if (!Application.isEditor || Application.isPlaying)
                    GameObject.DontDestroyOnLoad(gameObject);

                ObscuredCheatingDetector.StartDetection(new System.Action(OnObscuredCheatingDetected));
            }
        }

        public void OnObscuredCheatingDetected()
        {
            // The flag is set before the HUD check, so a detection is recorded even when no HUD
            // instance exists. Nothing shown ever resets it to false.
            this._ObscuredCheatingDetected = true;

            if (HHGameHUDControllerBase.instance != null)
                HHGameHUDControllerBase.instance.CheatDetectedProcess();
        }

        public void OnApplicationQuit()
        {
            // Teardown runs only if the detector was fetched. Clearing the field means a later
            // property read fetches Instance again.
            if (_ObscuredCheatingDetector != null)
            {
                ObscuredCheatingDetector.StopDetection();
                GameObject.Destroy(_ObscuredCheatingDetector.gameObject);
                _ObscuredCheatingDetector = null;
            }
        }
    }
}
