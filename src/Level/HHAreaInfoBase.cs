/*
 * Base for polygon-shaped level areas: gives each area a 64-bit id and answers whether a point
 * lies inside its 2D collider.
 */
using System;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Message;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Level
{
    [ExecuteInEditMode()]
    public class HHAreaInfoBase : NxActorBase
    {
        public long GUID;
        public Collider2D polyCollider { get; set; }

        protected virtual void OnEnable()
        {
            // A GUID is made only while it is 0, so a saved nonzero id survives every re-enable;
            // calling NewGUID directly always replaces it.
            if (GUID == 0)
            {
                NewGUID();
            }
            if (polyCollider == null)
            {
                polyCollider = GetComponent<Collider2D>();
            }
        }

        public long NewGUID()
        {
            GUID = CYRATIA.Managed.Security.EncryptExtensions.GetInt64HashCode(Guid.NewGuid().ToString());
            return GUID;
        }

        public bool OverlapPoint(NxActor testActor)
        {
            if (testActor == null)
                return false;

            // The actor's 3D location is cut to 2D, dropping z.
            return OverlapPoint((Vector2)testActor.Location);
        }

        public bool OverlapPoint(Vector2 testLocation)
        {
            if (polyCollider == null)
                return false;

            return polyCollider.OverlapPoint(testLocation);
        }

    }
}
