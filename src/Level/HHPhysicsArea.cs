/*
 * Gives level areas their own ground friction. Each enabled area is added to a static list shared
 * by all instances and removed when disabled. The static GetFriction overloads return the Friction
 * of the first listed area whose collider holds the point, or HHTeamGame.worldGroundFriction when
 * none does or the actor is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Message;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;
using Telnolor.PolyNav2D;

namespace Telnolor.HiddenHeart.Level
{
    [ExecuteInEditMode()]
    public class HHPhysicsArea : HHAreaInfoBase
    {
        [Range(0, 500)]
        public float Friction = 25.0f;

        private static NxSinglyLinkedList<HHPhysicsArea> AllPhysicsArea = null;

        public float GetFriction()
        {
            return Friction;
        }

        public static float GetFriction(NxActor testActor)
        {
            if (testActor == null)
            {
                return HHTeamGame.worldGroundFriction;
            }

            return GetFriction(testActor.Location);
        }

        public static float GetFriction(Vector3 testLocation)
        {
            // When areas overlap, the one met first in the list wins.
            for (NxSinglyLinkedList<HHPhysicsArea> Iter = AllPhysicsArea; Iter != null; Iter = Iter.Next)
            {
                // Only the x and y of the location are tested.
                if (Iter.Node != null && Iter.Node.OverlapPoint((Vector2)testLocation))
                {
                    return Iter.Node.GetFriction();
                }
            }

            return HHTeamGame.worldGroundFriction;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (polyCollider != null)
            {
                polyCollider.isTrigger = true;
            }
            AllPhysicsArea = AllPhysicsArea.Add(this);
        }

        private void OnDisable()
        {
            AllPhysicsArea = AllPhysicsArea.Remove(this);
        }

    }
}
