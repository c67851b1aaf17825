/*
 * Shakes this object side to side along local X around DefaultMeshOffset, shrinking the swing each
 * cycle until JiggleDistance falls to minJiggleValue and the object snaps back. DoJiggle starts a
 * shake with given or default settings scaled by HHGame.MakePixelPerfectUnit. OnUpdate moves the
 * transform and decays the distance; it is run by Update every frame, also in the editor because
 * of ExecuteInEditMode, or can be called directly. StopJiggle ends a shake early. These methods
 * share bDoingJiggle, the start time and the runtime values, and Start sets minJiggleValue and
 * scales those values.
 */
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
    [ExecuteInEditMode]
    public class HHJiggleHelper : MonoBehaviour
    {
        private Transform cachedTransform = null;
        [SerializeField]
        private bool bDoingJiggle = false;
        public bool IsDoingJiggle { get { return bDoingJiggle; } }
        /// <summary>
        /// Time.time when the current cycle began; OnUpdate moves it forward each time a cycle
        /// ends.
        /// </summary>
        private float startJiggleTime = 0.0f;
        private float JiggleTimer = 0.0f;

        /// <summary>
        /// Each serialized Default value keeps the unscaled setting, and its runtime twin below is
        /// the one OnUpdate reads and decays.
        /// </summary>
        [SerializeField]
        private float DefaultJiggleAmount = 25f;
        private float JiggleAmount = 25f;
        [SerializeField]
        private float DefaultJiggleDistance = 25f;
        private float JiggleDistance = 25f;
        [SerializeField]
        private float DefaultJiggleSpeed = 10000f;
        private float JiggleSpeed = 10000f;
        [SerializeField]
        private float DefaultJiggleDecay = 0.4f;
        private float JiggleDecay = 0.4f;
        /// <summary>
        /// Start replaces this with HHGame.MakePixelPerfectUnit, so the stop threshold is one
        /// scaled unit.
        /// </summary>
        private float minJiggleValue = 0.001f;

        void OnEnable()
        {
            if (null == cachedTransform)
            {
                cachedTransform = gameObject.transform;
            }
        }

        public Vector3 DefaultMeshOffset { get; set; }

        /// <summary>
        /// Copies the defaults into the runtime values without the MakePixelPerfectUnit factor and
        /// snaps the transform back, but leaves bDoingJiggle as it is.
        /// </summary>
        public void Reset()
        {
            JiggleAmount = DefaultJiggleAmount;
            JiggleDistance = DefaultJiggleDistance;
            JiggleSpeed = DefaultJiggleSpeed;
            JiggleDecay = DefaultJiggleDecay;
            if (cachedTransform == null)
            {
                cachedTransform = gameObject.transform;
            }
            cachedTransform.localPosition = DefaultMeshOffset;
        }

        public void SetDefaultJiggleValues(float InJiggleAmount, float InJiggleDistance, float InJiggleSpeed, float InJiggleDecay)
        {
            DefaultJiggleAmount = InJiggleAmount;
            JiggleAmount = DefaultJiggleAmount * HHGame.MakePixelPerfectUnit;
            DefaultJiggleDistance = InJiggleDistance;
            JiggleDistance = DefaultJiggleDistance * HHGame.MakePixelPerfectUnit;
            DefaultJiggleSpeed = InJiggleSpeed;
            JiggleSpeed = DefaultJiggleSpeed * HHGame.MakePixelPerfectUnit;
            DefaultJiggleDecay = InJiggleDecay;
            JiggleDecay = DefaultJiggleDecay;
        }

        // Use this for initialization
        void Start()
        {
            cachedTransform = gameObject.transform;
            minJiggleValue = HHGame.MakePixelPerfectUnit;

            SetDefaultJiggleValues(DefaultJiggleAmount, DefaultJiggleDistance, DefaultJiggleSpeed, DefaultJiggleDecay);
        }

        // Update is called once per frame
        void Update()
        {
            OnUpdate(Time.deltaTime);
        }

        public void OnUpdate(float deltaTime)
        {
            if (!bDoingJiggle || null == cachedTransform)
            {
                return;
            }

            if (Mathf.Abs(JiggleAmount) > float.Epsilon
                && Mathf.Abs(JiggleDistance) > float.Epsilon
                && JiggleDistance <= minJiggleValue
                )
            {
                cachedTransform.localPosition = DefaultMeshOffset;
                bDoingJiggle = false;
            }
            else
            {
                JiggleTimer = (Time.time - startJiggleTime) * JiggleSpeed;
                // Amplitude is JiggleAmount times JiggleDistance times Time.timeScale, so a zero
                // time scale holds the object at DefaultMeshOffset.
                cachedTransform.localPosition = DefaultMeshOffset + Vector3.right * ( GlobalMath.SinTab( JiggleTimer ) * ( JiggleAmount * JiggleDistance * Time.timeScale ) );

                if (JiggleTimer > 2.0f * Mathf.PI)
                {
                    startJiggleTime = Time.time;
                    // A cycle ends when the timer passes 2π, and the distance shrinks by the
                    // clamped decay. With decay 0.4 and a distance of 25 units it goes 15, 9, 5.4,
                    // and so on, reaching about 0.7 after seven cycles; that is at or under a
                    // one-unit minJiggleValue, so the next update stops the shake.
                    JiggleDistance *= 1.0f - Mathf.Clamp01(JiggleDecay);
                }
            }
        }

        public void StopJiggle()
        {
            cachedTransform.localPosition = DefaultMeshOffset;
            bDoingJiggle = false;
        }

        public void DoJiggle()
        {
            DoJiggle(DefaultJiggleAmount, DefaultJiggleDistance, DefaultJiggleSpeed, DefaultJiggleDecay);
        }

        public void DoJiggle(float InJiggleAmount, float InJiggleDistance, float InJiggleSpeed, float InJiggleDecay)
        {
            if (!bDoingJiggle)
            {
                // Only a fresh shake takes a new start time, so calling this mid-shake keeps the
                // phase but restores full amount, distance and speed.
                startJiggleTime = Time.time;
            }
            bDoingJiggle = true;
            JiggleAmount = InJiggleAmount * HHGame.MakePixelPerfectUnit;
            JiggleDistance = InJiggleDistance * HHGame.MakePixelPerfectUnit;
            JiggleSpeed = InJiggleSpeed * HHGame.MakePixelPerfectUnit;
            JiggleDecay = InJiggleDecay;
        }
    }

} //namespace Telnolor.HiddenHeart
