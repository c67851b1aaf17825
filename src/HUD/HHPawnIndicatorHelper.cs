/*
 * Places a team-coloured sprite indicator for a pawn in one of three ways: at a world location
 * raised by an offset, mirrored beside a camera position for screen-space use, or parented to an
 * owner at a height. The scale captured on Awake and OnEnable is the base that both SetLocation
 * overloads reapply. The screen-space overload overwrites that base's x with plus or minus 1
 * according to bFlipped, so the change carries into later world-space calls. OnDisable and Detach
 * reset scale to one and local position to zero, and Detach also unparents. Awake hides the
 * GameObject from the Hierarchy window.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHPawnIndicatorHelper : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer thisSpriteRenderer        ;

        /// <summary>
        /// Read only by the screen-space SetLocation; callers set it.
        /// </summary>
        public bool bFlipped { get; set; }

        /// <summary>
        /// Scale reapplied by both SetLocation overloads; captured again on each enable.
        /// </summary>
        protected Vector3 localScale;

        private Transform _cachedTransform;
        /// <summary>
        /// 캐시된 트랜스폼 (this.transform 과 같음)
        /// </summary>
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
        /// MonoBehavior의 Awake.
        /// </summary>
        void Awake()
        {
            localScale = cachedTransform.localScale;
            gameObject.hideFlags = HideFlags.HideInHierarchy;

        }

        /// <summary>
        /// MonoBehavior의 OnEnable. 활성화될 시 호출
        /// </summary>
        void OnEnable()
        {
            // OnDisable resets the transform's scale to one, so after a re-enable the captured
            // base is one. On the first enable it repeats the scale Awake read.
            localScale = cachedTransform.localScale;
        }

        void OnDisable()
        {
            if (cachedTransform != null)
            {
                cachedTransform.localScale = Vector3.one;
                cachedTransform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// World Space Location
        /// </summary>
        /// <param name="location"></param>
        public void SetLocation(Vector3 location, float offset)
        {
            if (cachedTransform != null)
            {
                // Offset raises the indicator along world y; location y 1.5 with offset 0.5 places
                // it at y 2.
                location.y += offset;
                cachedTransform.position = location;
                cachedTransform.localScale = localScale;
            }
        }

        /// <summary>
        /// Screen Space Location
        /// </summary>
        /// <param name="location"></param>
        public virtual void SetLocation(Vector3 location, float cameraLocation, float offset)
        {
            if (cachedTransform != null)
            {
                localScale.x = bFlipped ? -1 : 1;

                // Only x is replaced, and y and z of location are kept. Unflipped, x =
                // cameraLocation - offset + 0.25; flipped, x = cameraLocation + offset - 0.25.
                // With camera 0 and offset 2 that gives -1.75 or 1.75.
                location.x = bFlipped ? cameraLocation + offset - 0.25f : cameraLocation - offset + 0.25f;
                cachedTransform.position = location;
                cachedTransform.localScale = localScale;

            }
        }

        public void SetColor(Color teamColor)
        {
            if (thisSpriteRenderer != null)
            {
                thisSpriteRenderer.color = teamColor;
            }
        }

        public void Attach(Transform Owner, float collisionHeight)
        {
            if (cachedTransform != null)
            {
                // Local position is set after parenting, so it is measured in the owner's space:
                // collisionHeight above the owner's pivot.
                cachedTransform.parent = Owner;
                cachedTransform.localPosition = Vector3.up * collisionHeight;
            }
        }

        public bool IsAttached()
        {
            // Any parent counts, not only the owner passed to Attach.
            return cachedTransform != null && cachedTransform.parent != null;
        }
        public void Detach()
        {
            // Restores the same neutral pose OnDisable uses, then unparents.
            cachedTransform.localScale = Vector3.one;
            cachedTransform.localPosition = Vector3.zero;
            cachedTransform.parent = null;
        }
    }

}
