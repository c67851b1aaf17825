/*
 * Shows a logo with optional fades, then asks the parent's HHLogoScene for the next logo. Start
 * optionally fades every child UIWidget in, and the tween callbacks set the fade-in and fade-out
 * end flags. Update waits for fade-in to end, counts exposure time, then starts the fade-out or,
 * once it has ended, calls NextLogo.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHLogoExposureController : MonoBehaviour
    {
        public bool _fadeIn = false;
        public bool _fadeOut = false;
        public float _exposureTime = 1.0f;

        private float _totalViewTime = 0.0f;
        private bool _fadeInEnd = false;
        private bool _fadeOutEnd = false;
        /// <summary>
        /// Set while fade tweens are running, so the fade-out is started only once rather than
        /// every frame.
        /// </summary>
        private bool _tweenFlag = false;

        protected virtual void Start()
        {
            // Skipped fades are marked as ended up front, so Update's checks treat them as already
            // done.
            if (!_fadeOut)
                _fadeOutEnd = true;

            if (!_fadeIn)
                _fadeInEnd = true;
            else
            {
                UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget widget in widgets)
                    addFadeIn(widget);
            }
        }

        void addFadeIn(UIWidget widget)
        {
            widget.alpha = 0.0f;

            // Any one finishing tween runs fadeInEnd, which ends the fade-in for the whole logo.
            TweenAlpha tween = TweenAlpha.Begin(widget.gameObject, 0.5f, 1.0f);
            tween.SetOnFinished(new EventDelegate.Callback(fadeInEnd));
            tween.PlayForward();

            _tweenFlag = true;
        }

        void addFadeOut(UIWidget widget)
        {
            widget.alpha = 1.0f;

            TweenAlpha tween = TweenAlpha.Begin(widget.gameObject, 0.5f, 0.0f);
            tween.SetOnFinished(new EventDelegate.Callback(fadeOutEnd));
            tween.PlayForward();

            _tweenFlag = true;
        }

        protected virtual void Update()
        {
            // Exposure is counted only after the fade-in, so a 0.5 s fade and _exposureTime 1.0
            // show the logo about 1.5 s before it fades out.
            if (!_fadeInEnd || !gameObject.activeSelf)
                return;

            //Counting.
            _totalViewTime += Time.deltaTime;
            if (_totalViewTime < _exposureTime)
                return;

            // Once fade-out has ended, the else branch calls NextLogo again on each later frame.
            if (_fadeOut && !_fadeOutEnd && !_tweenFlag)
            {
                UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget widget in widgets)
                    addFadeOut(widget);
            }
            else if (_fadeOutEnd)
                transform.parent.GetComponent<HHLogoScene>().NextLogo();
        }

        public void fadeInEnd()
        {
            _fadeInEnd = true;
            _tweenFlag = false;
        }

        public void fadeOutEnd()
        {
            _fadeOutEnd = true;
            _tweenFlag = false;
        }
    }

    public class HHLogoFlickerController : HHLogoExposureController
    {
        public GameObject _flickerObject;
        public float _delay = 0.5f;
        float _deltaTime = 0.0f;

        protected override void Update()
        {
            base.Update();

            // This timer keeps running even when the base Update returns early, so the object
            // flickers during the fade-in too.
            _deltaTime += Time.deltaTime;
            if (_deltaTime < _delay)
                return;
            _deltaTime = 0.0f;

            _flickerObject.SetActive(!_flickerObject.activeSelf);
        }
    }
}
