/*
 * Minimap element attached one unit ahead of the player camera, with animations played through the
 * base class's Play. The methods toggle a current indicator object on or off. Update hides the
 * object once the match has begun and is over.
 */
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHMinimapHelper : HHAnimatorHelper
    {
        [SerializeField]
        private string ActiveAnimName;
        [SerializeField]
        private GameObject CurrentIndicator;
        
        public override void Init(HHGameReplicationInfo GRI, Camera PlayerCamera)
        {

            this.GRI = GRI;
            this.PlayerCamera = PlayerCamera;

            // Reparents only when there is no parent, keeping any existing placement, but the
            // local position is overwritten with one unit forward either way.
            if (cachedTransform.parent == null)
            {
                cachedTransform.parent = PlayerCamera.transform;
            }
            
            localPosition = Vector3.forward;
            cachedTransform.transform.localPosition = localPosition;

        }
        
        public void PlayIdleAnim()
        {
            Play();
        }
        
        public void Deactive()
        {
            if (CurrentIndicator != null)
            {
                CurrentIndicator.SetActive(false);
            }
        }
        
        public void PlayActiveAnim()
        {
            Play(null, ActiveAnimName);
        }

        public void Active()
        {
            
            if (CurrentIndicator != null)
            {
                CurrentIndicator.SetActive(true);
            }

        }

        /// <summary>
        /// True hides the indicator and false shows it, the same effect as Deactive and Active.
        /// </summary>
        public void Grayscale(bool bGrayscaled)
        {
            if (CurrentIndicator != null)
            {
                CurrentIndicator.SetActive(!bGrayscaled);
            }
        }
        
        private void Update()
        {
            if (GRI == null)
            {
                return;
            }

            if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
            {
                gameObject.SetActive(false);
                return;
            }
        }
    }
}
