/*
 * Draws an HP bar that follows a pawn. The `value` property sets the foreground's horizontal scale
 * and `color` sets its tint. `Attach` parents the gauge to a pawn and offsets the pawn's vertical
 * scale. While attached, `LateUpdate` keeps the bar above the pelvis socket each frame, or parks
 * it at `NxHelper.outOfTheWay` while the pawn is burrowed. `Detach` undoes this, clears the pawn's
 * reference to the gauge and resets the bar to full so it can be reused. Nothing moves until
 * `Attach` has set an owner and a parent.
 */
using Telnolor.Core;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
    public class HHHPGauge : MonoBehaviour
    {
        public Transform trForeground;

        [SerializeField, Tooltip("HP Gauge")]
        SpriteRenderer rForeground = null;

        Transform _cachedTransform = null;
        protected Transform cachedTransform {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        Vector3 _Scale = Vector3.one;

        Color _color = Color.white;
        public Color color
        {
            get { return _color; }
            set
            {
                _color = value;
                SetColor();
            }
        }

        float _value = 1f;
        public float value
        {
            get { return _value; }
            set
            {
                // Out-of-range input is clamped before the bar is rescaled, so 1.4 becomes 1 and
                // -0.2 becomes 0.
                _value = Mathf.Clamp01(value);
                SetValue();
            }
        }

        private Vector3 Location
        {
            get { return trForeground.localPosition; }
            set { trForeground.localPosition = value; }
        }

        private Vector3 Scale
        {
            get { return trForeground.localScale; }
            set { trForeground.localScale = value; }
        }

        HHGamePawn Owner = null;
        Vector3 localPosition = Vector3.zero;

        void LateUpdate()
        {
            if (Owner != null && cachedTransform.parent != null)
            {
                if (!Owner.bBurrowed)
                {
                    // Only y is recomputed each frame; x and z keep what Attach set. With the
                    // socket 1.2 above the pawn's location and a half height of 0.5, the bar sits
                    // at y 1.7.
                    localPosition.y = Owner.PelvisSocketLocation.y - Owner.Location.y + Owner.actorBounds.extents.y;
                    cachedTransform.localPosition = localPosition;
                }
                else
                {
                    // While burrowed the gauge stays parented but is moved out of view; it returns
                    // on the first frame after the pawn unburrows.
                    cachedTransform.localPosition = NxHelper.outOfTheWay;
                }
            }
        }

        void SetColor()
        {
            rForeground.color = _color;
        }

        void SetValue()
        {
            // Reads the current scale first so only x changes; at value 0.25 the foreground keeps
            // its y and z and shrinks to a quarter of its full width.
            _Scale = Scale;
            _Scale.x = value;
            Scale = _Scale;
        }

        public bool IsAttached()
        {
            // Attachment is judged by having a parent, not by the Owner field.
            return cachedTransform != null && cachedTransform.parent != null;
        }

        public void Attach(HHGamePawn owner)
        {
            if (owner == null)
            {
                // A null owner leaves the gauge exactly as it was.
                return;
            }

            enabled = true;
            Owner = owner;

            cachedTransform.parent = Owner.transform;
            Vector3 v = cachedTransform.parent.localScale;

            // Dividing by the parent's y scale offsets the pawn's scaling on every axis: a y scale
            // of 2 gives ryscale 0.5, a local scale of 0.35 and a height of half the bounds
            // extent.
            float ryscale = 1f / v.y;

            localPosition.x = 0f;
            localPosition.y = owner.actorBounds.extents.y * ryscale;
            // Negative z by the pixel-perfect unit separates the bar from the pawn's sprite along
            // z.
            localPosition.z = -HHGame.MakePixelPerfectUnit;
            cachedTransform.localPosition = localPosition;
            cachedTransform.localScale = Vector3.one * 0.7f * ryscale;
        }

        public void Detach()
        {
            if (Owner == null)
            {
                // The early return makes a second Detach do nothing.
                return;
            }

            // The pawn's link to this gauge is cleared while Owner is still set.
            Owner.HpHudObject = null;

            Owner = null;
            cachedTransform.parent = null;
            cachedTransform.localPosition = NxHelper.outOfTheWay;
            // Resets to full width so the next Attach starts from a full bar.
            value = 1;
            enabled = false;
        }
    }
}
