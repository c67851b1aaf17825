/*
 * Draws a horizontal gauge by writing a value clamped to 0 to 1 into the x scale of trForeground.
 * Each Update reads the value from the callback given to Init. The gauge drops to 0 when the
 * callback or replication info is missing, and the object hides once the match has begun and is
 * over.
 */
using System;
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHGaugeHelper : MonoBehaviour
    {
        public Transform trForeground;

        [Tooltip("Gauge")]
        [SerializeField]
        private SpriteRenderer rForeground;

        private Color _color = Color.white;
        public Color color
        {
            get
            {
                return(_color);
            }
            set
            {
                _color = value;
                SetColor();
            }
        }

        private float _value = 1f;
        public float value
        {
            get
            {
                return(_value);
            }
            set
            {
                // For example, 1.4 becomes 1 and -0.2 becomes 0, while 0.25 sets x scale to 0.25.
                _value = Mathf.Clamp01(value);
                SetValue();
            }
        }

        private Vector3  _Scale;

        private Vector3 Scale
        {
            get
            {
                return(trForeground.localScale);
            }
            set
            {
                trForeground.localScale = value;
            }
        }

        private void SetColor()
        {
            rForeground.color = _color;
        }

        /// <summary>
        /// Only x changes; y and z are read from the current scale and kept.
        /// </summary>
        private void SetValue()
        {
            _Scale = Scale;
            _Scale.x = value;
            Scale = _Scale;
        }

        private Func<float> currentValue;

        protected HHGameReplicationInfo GRI;
        
        public void Init(HHGameReplicationInfo GRI, Func<float> currentValue)
        {
            this.GRI = GRI;
            this.currentValue = currentValue;
        }

        private void Update()
        {
            if (GRI == null || currentValue == null)
            {
                value = 0f;
                return;
            }

            if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
            {
                gameObject.SetActive(false);
                return;
            }

            value = currentValue();
        }

        /// <summary>
        /// Clears the callback, so later Updates keep the gauge at 0 until Init runs again. Unity's
        /// editor also calls a MonoBehaviour method named Reset when the component is added or
        /// reset.
        /// </summary>
        public void Reset()
        {
            currentValue = null;
            value = 0f;
        }
    }
}
