/*
 * Plays Idle, Drop and FadeOut states on a treasure box animator. In each LateUpdate it reports
 * the change in trRoot's animated local x to OnAnimatorMoveEvent, then pins that x to 0. The
 * animation's sideways motion therefore reaches a subscriber as a per-frame distance instead of
 * moving the sprite. PlayDropAnimation waits for the clip length, runs its callback, drops the
 * subscriber and goes back to Idle.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Core;
using System;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHDroppedTreasureBoxHelper : MonoBehaviour
    {
        [SerializeField]
        private Animator thisAnimator;
        [SerializeField]
        private SpriteRenderer rTreasureBox;
        [SerializeField]
        private Transform trRoot;

        private Transform _cachedTransform;
        protected Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        /// <summary>
        /// Set by other code and cleared both on disable and when a drop ends.
        /// </summary>
        public Action<float> OnAnimatorMoveEvent;
        private Vector3 deltaPosition;

        private void OnEnable()
        {
            // Zeroed on enable so that the first delta afterwards is trRoot's x itself.
            deltaPosition = Vector3.zero;
            
            if (thisAnimator != null)
            {
                thisAnimator.Play("Idle");
            }
        }

        private void OnDisable()
        {
            OnAnimatorMoveEvent = null;
        }

        public void SetTreasureBox(Sprite sprte)
        {
            if (rTreasureBox != null)
            {
                rTreasureBox.sprite = sprte;
            }
        }

        public void PlayDropAnimation(Action OnAnimEndEvent)
        {
            if (thisAnimator != null)
            {
                thisAnimator.Play("Drop");
                
                StartCoroutine(OnAnimEnd(OnAnimEndEvent));
            }
        }

        public void PlayIdleAnimation()
        {
            if (thisAnimator != null)
            {
                thisAnimator.Play("Idle");
            }
        }

        public void PlayFadeOutAnimation()
        {
            if (thisAnimator != null)
            {
                thisAnimator.Play("FadeOut");
            }
        }

        private void LateUpdate()
        {
            if (thisAnimator != null && trRoot != null)
            {
                // For example, an animated x of 0.2 and then 0.5 on the next frame reports 0.3.
                // Setting x to 0 below keeps the box from sliding, and the animator writes x again
                // on the next update.
                float deltaDistance = trRoot.localPosition.x - deltaPosition.x;
                if (OnAnimatorMoveEvent != null)
                {
                    OnAnimatorMoveEvent(deltaDistance);
                }
                deltaPosition = trRoot.localPosition;
                trRoot.localPosition = new Vector3(0f, deltaPosition.y, deltaPosition.z);
            }
        }

        private IEnumerator OnAnimEnd(Action OnAnimEndEvent)
        {
            // Waits one frame so the Animator has entered Drop before its state length is read.
            yield return null;

            AnimatorStateInfo animatorStateInfo = thisAnimator.GetCurrentAnimatorStateInfo(0);
            float animLength = animatorStateInfo.length;
            if (animLength > 0)
            {
                yield return new WaitForSeconds(animLength);
            }

            if (OnAnimEndEvent != null)
            {
                OnAnimEndEvent();
            }

            OnAnimatorMoveEvent = null;
            if (thisAnimator != null)
            {
                thisAnimator.Play("Idle");
            }
        }
    }
}
