/*
 * Shows a three-slot portrait box fixed in front of the player camera, without ordering or slide
 * animations of its own. Init deactivates the three portraits, parents the box to the camera when
 * it has no parent, puts it one unit forward, then calls UpdateLocation and SlideIn. Add turns a
 * slot on and initialises it directly, and Update hides the box once the match has begun and
 * ended.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHPortraitBoxHelper : HHUIHelperBase
    {
        [SerializeField] private HHPortraitHelper[] Portraits;
        public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera)
        {
            this.GRI = GRI;
            this.PlayerCamera = PlayerCamera;

            try
            {
                Portraits[0].SetActive(false);
                Portraits[1].SetActive(false);
                Portraits[2].SetActive(false);
            }

            catch (System.Exception ex)
            {
                throw ex;
            }

            // A parent set elsewhere is kept; only an unparented box moves under the camera.
            if (cachedTransform.parent == null)
            {
                cachedTransform.parent = PlayerCamera.transform;
            }

            localPosition = Vector3.forward;
            transform.localPosition = localPosition;

            UpdateLocation();
            SlideIn();
        }

        /// <summary>
        /// slotIndex is 0-based here and indexes Portraits directly.
        /// </summary>
        public void Add(int slotIndex, Texture2D texPortrait, HHAIController Owner, HHSpriteAssets GradeSpriteCollections)
        {
            Portraits[slotIndex].SetActive(true);
            Portraits[slotIndex].Init(GRI, PlayerCamera, texPortrait, Owner, GradeSpriteCollections);
        }

        void Update()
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
