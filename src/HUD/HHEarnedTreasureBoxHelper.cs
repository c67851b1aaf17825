/*
 * Shows the earned treasure box count as a ones sprite and a tens sprite, placed in front of the
 * player camera. Update polls the replication info each frame. On a change it restarts the Earned
 * animation and redraws the digits, and it hides the object once the match has begun and is over.
 */
using UnityEngine;
using UnityEngine.UI;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHEarnedTreasureBoxHelper : HHUIHelperBase
    {
        [SerializeField]
        private Animator thisAnimator;
        [SerializeField]
        private SpriteRenderer sprEarnedTreasureBoxCount;
        [SerializeField]
        private SpriteRenderer sprEarnedTreasureBoxCount10;

        private HHSpriteAssets SpriteCollections;

        /// <summary>
        /// -1 makes the first Update redraw, unless the count itself is -1.
        /// </summary>
        private int lastEarnedTreasureBoxCount = -1;
        public void Init(HHSpriteAssets SpriteCollections, HHGameReplicationInfo GRI, Camera PlayerCamera)
        {
            this.SpriteCollections = SpriteCollections;
            this.GRI = GRI;
            this.PlayerCamera = PlayerCamera;

            lastEarnedTreasureBoxCount = -1;

            // Attached to the camera one unit ahead along its forward axis.
            cachedTransform.parent = PlayerCamera.transform;
            localPosition = Vector3.forward;
            cachedTransform.transform.localPosition = localPosition;

            UpdateLocation();
        }

        private void Update()
        {
            if (GRI == null || SpriteCollections == null)
            {
                return;
            }

            if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
            {
                gameObject.SetActive(false);
                return;
            }

            if (lastEarnedTreasureBoxCount == GRI.earnedTreasureBoxCount)
            {
                return;
            }

            // Restarts Earned from normalized time 0 on each change, even if it is still playing.
            thisAnimator.Play("Earned", 0, 0);
            lastEarnedTreasureBoxCount = GRI.earnedTreasureBoxCount;

            sprEarnedTreasureBoxCount.sprite = SpriteCollections.SpriteCollection[lastEarnedTreasureBoxCount % 10];
            // For example, a count of 27 shows 7 and a visible 2, while a count of 5 shows 5 and
            // hides the tens sprite.
            int firstDigits = lastEarnedTreasureBoxCount / 10;
            if (firstDigits > 0)
            {
                sprEarnedTreasureBoxCount10.gameObject.SetActive(true);
            }
            else
            {
                sprEarnedTreasureBoxCount10.gameObject.SetActive(false);
            }
            sprEarnedTreasureBoxCount10.sprite = SpriteCollections.SpriteCollection[firstDigits];
        }
    }
}
