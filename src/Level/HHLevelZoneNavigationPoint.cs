/*
 * Level-zone editor components that register themselves with the HHLevelZoneCreator on their root
 * object. Navigation points, player starts and prefabs find the creator on their root transform
 * when enabled, add themselves to its matching list, and remove themselves on destroy. Tiles fetch
 * the creator from a parent to pick sprite materials in play mode, and triggers forward 2D trigger
 * events to assignable callbacks.
 */
using System;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Message;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;
using Telnolor.HiddenHeart;
using Telnolor.Level;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.Level
{
    [ExecuteInEditMode()]
    public class HHLevelZoneNavigationPoint : NxNavigationPoint
    {
        public const float CollisionRadius = 0.75f;
        [SerializeField] public HHLevelZoneNavigationPoint[] ConnectedNavigationPoints;

        public HHLevelZoneCreator attachedLevelZoneCreator { get; set; }

        [SerializeField] public string GUID = string.Empty;

        private Vector3 _Location = Vector3.zero;
        /// <summary>
        /// Returns the world position with z replaced by Location.y; for example, a transform at
        /// (3, 5, 0) whose Location.y is 5 yields (3, 5, 5).
        /// </summary>
        public Vector3 position
        {
            get
            {
                _Location = transform.position;
                _Location.z = this.Location.y;
                return _Location;
            }
        }

        public Vector3 scale
        {
            get { return transform.localScale; }
        }

        public Vector3 rotation
        {
            get { return transform.rotation.eulerAngles; }
        }

        /// <summary>
        /// Fills GUID only when it is empty, hashing a fresh Guid's text to a 64-bit value stored
        /// as a decimal string, so a serialized id stays fixed across later enables.
        /// </summary>
        public string NewGUID()
        {
            if (string.IsNullOrEmpty(GUID))
            {
                GUID = CYRATIA.Managed.Security.EncryptExtensions.GetInt64HashCode(Guid.NewGuid().ToString()).ToString();
            }
            return GUID;
        }

        protected virtual void OnEnable()
        {
            NewGUID();

            // The creator is looked up only when none is cached; a null result leaves the point
            // unregistered.
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxActorBase.NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.AddZoneNavigationPoint(this);
            }
        }

        protected virtual void Start()
        {
            // Start runs the GUID and registration steps of OnEnable once more.
            OnEnable();
        }

        protected override void OnDestroy()
        {
            // The creator is resolved again here in case it was never cached, so removal still
            // reaches the creator's list.
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxActorBase.NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.RemoveZoneNavigationPoint(this);
            }
            attachedLevelZoneCreator = null;
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Player start variant: carries a team number and slot index and registers in the creator's
    /// player-start list instead of the navigation-point list.
    /// </summary>
    [ExecuteInEditMode()]
    public class HHLevelZonePlayerStart : HHLevelZoneNavigationPoint
    {
        [SerializeField] public int TeamNumber = 0;
        [SerializeField] public byte SlotIndex = 0;

        /// <summary>
        /// This override does not call the base, so a player start is added only through
        /// AddZonePlayerStart; the inherited Start also reaches this override.
        /// </summary>
        protected override void OnEnable()
        {
            NewGUID();
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxActorBase.NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.AddZonePlayerStart(this);
            }
        }

        /// <summary>
        /// Mirrors OnEnable, taking the point out of the creator's player-start list.
        /// </summary>
        protected override void OnDestroy()
        {
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxActorBase.NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.RemoveZonePlayerStart(this);
            }
            attachedLevelZoneCreator = null;
        }
    }

    /// <summary>
    /// Marks a placed asset package for the creator's prefab list, exposing position, scale and
    /// rotation in the same form as navigation points.
    /// </summary>
    [ExecuteInEditMode()]
    public class HHLevelZonePrefab : NxActorBase
    {
        public string AssetPackageName = string.Empty;

        public HHLevelZoneCreator attachedLevelZoneCreator { get; set; }

        private Vector3 _Location = Vector3.zero;
        public Vector3 position
        {
            get
            {
                // Unlike navigation points, z here is copied from the transform's own y.
                _Location = transform.position;
                _Location.z = _Location.y;
                return _Location;
            }
        }

        public Vector3 scale
        {
            get { return transform.localScale; }
        }

        public Vector3 rotation
        {
            get { return transform.rotation.eulerAngles; }
        }


        void OnEnable()
        {
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.AddZonePrefab(this);
            }
        }

        void OnDestroy()
        {
            if (attachedLevelZoneCreator == null)
            {
                attachedLevelZoneCreator = NxGetComponent<HHLevelZoneCreator>(gameObject.transform.root);
            }
            if (attachedLevelZoneCreator != null)
            {
                attachedLevelZoneCreator.RemoveZonePrefab(this);
            }
            attachedLevelZoneCreator = null;
        }

    }

    /// <summary>
    /// Sprite tile whose renderer material is taken from the creator's WorldSpriteMaterials while
    /// the game runs.
    /// </summary>
    [ExecuteInEditMode()]
    public class HHLevelZoneTile : NxActorBase
    {
        [System.NonSerialized]
        private HHLevelZoneCreator LevelZoneCreator = null;
        public string shaderName = "Sprites/DiffuseFlash"; // Additive DiffuseFlash

        private SpriteRenderer _cachedSpriteRenderer = null;
        public SpriteRenderer cachedSpriteRenderer
        {
            get
            {
                if (_cachedSpriteRenderer == null)
                {
                    _cachedSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
                }

                return _cachedSpriteRenderer;
            }
        }

        void OnEnable()
        {
            // Unlike the other zone parts, the creator is searched among parents, not through the
            // root transform.
            this.LevelZoneCreator = this.gameObject.GetComponentInParent<HHLevelZoneCreator>();

            // A tile with no SpriteRenderer gets one added, so the block below has a renderer to
            // work on.
            if (cachedSpriteRenderer == null)
            {
                _cachedSpriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            }

            // Materials are swapped only in play mode, leaving edit-mode rendering untouched.
            if ((_cachedSpriteRenderer != null) && (Application.isPlaying))
            {
                // Additive is tested first, so a name holding both words takes material 0; the
                // default Sprites/DiffuseFlash holds only Flash and takes material 1, and a name
                // with neither keeps its current material.
                if (shaderName.Contains("Additive"))
                {
                    _cachedSpriteRenderer.material = LevelZoneCreator.WorldSpriteMaterials[0];
                    _cachedSpriteRenderer.sharedMaterial = LevelZoneCreator.WorldSpriteMaterials[0];
                }
                else if (shaderName.Contains("Flash"))
                {
                    _cachedSpriteRenderer.material = LevelZoneCreator.WorldSpriteMaterials[1];
                    _cachedSpriteRenderer.sharedMaterial = LevelZoneCreator.WorldSpriteMaterials[1];
                }
            }
        }

    }

    /// <summary>
    /// Trigger polygon that passes enter, stay and exit events to whoever subscribes to its three
    /// callbacks, along with the actor found at the touching collider's root.
    /// </summary>
    [RequireComponent(typeof(PolygonCollider2D))]
    public class HHLevelZoneTrigger : NxActorBase
    {
        public Action<NxActor, HHLevelZoneTrigger> NotifyOnTriggerEnter2D;
        public Action<NxActor, HHLevelZoneTrigger> NotifyOnTriggerStay2D;
        public Action<NxActor, HHLevelZoneTrigger> NotifyOnTriggerExit2D;

        [SerializeField] public string GUID = string.Empty;

        private PolygonCollider2D _cachedPolygonCollider2D = null;
        /// <summary>
        /// Lazily fetches the polygon collider, adding one if absent, and marks it as a trigger.
        /// </summary>
        public PolygonCollider2D cachedPolygonCollider2D
        {
            get
            {
                if (_cachedPolygonCollider2D == null)
                {
                    _cachedPolygonCollider2D = gameObject.GetComponent<PolygonCollider2D>() ?? gameObject.AddComponent<PolygonCollider2D>();

                    _cachedPolygonCollider2D.isTrigger = true;
                }
                return _cachedPolygonCollider2D;
            }
        }

        void OnEnable()
        {
            // Each enable re-fetches the collider and forces isTrigger, then makes the GUID if it
            // is still empty.
            _cachedPolygonCollider2D = gameObject.GetComponent<PolygonCollider2D>() ?? gameObject.AddComponent<PolygonCollider2D>();
            _cachedPolygonCollider2D.isTrigger = true;

            NewGUID();
        }

        public string NewGUID()
        {
            if (string.IsNullOrEmpty(GUID))
            {
                GUID = CYRATIA.Managed.Security.EncryptExtensions.GetInt64HashCode(Guid.NewGuid().ToString()).ToString();
            }
            return GUID;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // The actor lookup runs only when someone is subscribed; the stay and exit handlers
            // follow the same pattern.
            if (NotifyOnTriggerEnter2D != null)
            {
                NxActor AttachedActor = NxGetComponent<NxActor>(GetRootTransform(other.gameObject.transform));
                NotifyOnTriggerEnter2D(AttachedActor, this);
            }
        }

        void OnTriggerStay2D(Collider2D other)
        {
            if (NotifyOnTriggerStay2D != null)
            {
                NxActor AttachedActor = NxGetComponent<NxActor>(GetRootTransform(other.gameObject.transform));
                NotifyOnTriggerStay2D(AttachedActor, this);
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (NotifyOnTriggerExit2D != null)
            {
                NxActor AttachedActor = NxGetComponent<NxActor>(GetRootTransform(other.gameObject.transform));
                NotifyOnTriggerExit2D(AttachedActor, this);
            }
        }

    }
}
