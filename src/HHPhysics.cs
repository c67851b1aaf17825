/*
 * Finds actors in a 2D area by walking NxActor's global actor list and writing matches into a
 * caller-supplied array, returning how many were written. The supported shapes are an axis-aligned
 * rectangle from two corners, a box around a center point, a four-point quad tested with
 * separating axes, and a horizontal radius with a vertical band. Every query skips actors flagged
 * bDeleteMe or not bProjTarget, and all but OverlapKnockbackBySM also skip actors whose z lies
 * outside an open depth range. Matches are stored in list order, and the walk stops when a match
 * turns up with the array already full.
 */
using System;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;

using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    internal static class HHPhysics
    {
        public static int OverlapAreaNonAlloc(Vector3 pointA, Vector3 pointB, NxActor[] results)
        {
            return OverlapAreaNonAlloc(pointA, pointB, results, float.MinValue, float.MaxValue);
        }

        public static int OverlapAreaNonAlloc(Vector3 pointA, Vector3 pointB, NxActor[] results, float minDepth)
        {
            return OverlapAreaNonAlloc(pointA, pointB, results, minDepth, float.MaxValue);
        }

        /// <summary>
        /// Corners may be passed in any order; each axis is swapped so pointA holds the minimum and
        /// pointB the maximum, turning (3,1) and (1,4) into (1,1) and (3,4).
        /// </summary>
        public static int OverlapAreaNonAlloc(Vector3 pointA, Vector3 pointB, NxActor[] results, float minDepth, float maxDepth)
        {
            // A null array yields 0. Slots beyond the returned count are never cleared, so they
            // may still hold actors from an earlier call.
            if (results == null)
            {
                return (0);
            }

            if (pointA.x > pointB.x)
            {
                float temp = pointB.x;
                pointB.x = pointA.x;
                pointA.x = temp;
            }
            if (pointA.y > pointB.y)
            {
                float temp = pointB.y;
                pointB.y = pointA.y;
                pointA.y = temp;
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            // Rect takes only x and y from the corners, and setting min then max leaves a rect
            // spanning exactly those two points.
            Rect adabRect = new Rect();
            adabRect.min = pointA;
            adabRect.max = pointB;
            // Actors are visited in global list order, so which ones fit into a full array depends
            // on that order.
            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                if (TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }
                
                // The depth range is open: an actor whose z equals minDepth or maxDepth is
                // skipped.
                if (WalkingNxActor.Location.z <= minDepth || WalkingNxActor.Location.z >= maxDepth)
                {
                    continue;
                }

                // Unity's Rect.Overlaps uses strict comparisons, so rectangles that only touch at
                // an edge do not count.
                if (adabRect.Overlaps(WalkingNxActor.GetCollision2DRect()))
                {
                    // This check stops once the array is full, so at most results.Length actors are
                    // written. With an array of 8, the scan stops after 8 hits.
                    if (resultLen > resultIdx)
                    {
                        results[resultIdx] = WalkingNxActor;
                        resultIdx++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (resultIdx);
        }

        /// <summary>
        /// Runs the same rectangle query but also skips Owner, and its depth limits are optional.
        /// </summary>
        public static int OverlapAreaNonAlloc(NxActor Owner, Vector3 pointA, Vector3 pointB, NxActor[] results, float minDepth = float.MinValue, float maxDepth = float.MaxValue)
        {
            if (results == null)
            {
                return (0);
            }

            if (pointA.x > pointB.x)
            {
                float temp = pointB.x;
                pointB.x = pointA.x;
                pointA.x = temp;
            }
            if (pointA.y > pointB.y)
            {
                float temp = pointB.y;
                pointB.y = pointA.y;
                pointA.y = temp;
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            Rect adabRect = new Rect();
            adabRect.min = pointA;
            adabRect.max = pointB;
            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                // Owner is compared by reference against each list entry, so the caller's own
                // actor is never returned.
                if (Owner == TestActor || TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }

                if (WalkingNxActor.Location.z <= minDepth || WalkingNxActor.Location.z >= maxDepth)
                {
                    continue;
                }

                if (adabRect.Overlaps(WalkingNxActor.GetCollision2DRect()))
                {
                    if (resultLen > resultIdx)
                    {
                        results[resultIdx] = WalkingNxActor;
                        resultIdx++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (resultIdx);
        }

        /// <summary>
        /// Each actor is treated as a box centered on GetCollisionCenter() plus Location, with
        /// GetCollisionRadius() as its half width and half of GetCollisionHeight() as its half
        /// height.
        /// </summary>
        public static int OverlapAreaNonAlloc(NxActor Owner, Vector3 center, float halfWidth, float halfHeight, NxActor[] results, float minDepth, float maxDepth)
        {
            if (results == null)
            {
                return (0);
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            Vector3 CollCenter;
            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                if (Owner == TestActor || TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }

                if (WalkingNxActor.Location.z <= minDepth || WalkingNxActor.Location.z >= maxDepth)
                {
                    continue;
                }

                CollCenter = WalkingNxActor.GetCollisionCenter() + WalkingNxActor.Location;
                // Two boxes overlap when both center distances are below the summed half sizes.
                // With center (0,0), halfWidth 1 and an actor of radius 1 at the same y, an actor
                // at x 1.5 gives 1.5 < 2 and is a hit, while one at x 2.5 is missed.
                if (Mathf.Abs(center.x - CollCenter.x) < WalkingNxActor.GetCollisionRadius() + halfWidth && Mathf.Abs(center.y - CollCenter.y) < WalkingNxActor.GetCollisionHeight() * 0.5f + halfHeight)
                {
                    if (resultLen > resultIdx)
                    {
                        results[resultIdx] = WalkingNxActor;
                        resultIdx++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (resultIdx);
        }

        /// <summary>
        /// Works like the owner rectangle query but has no depth filter, so actors at any z can
        /// match.
        /// </summary>
        public static int OverlapKnockbackBySM(NxActor Owner, Vector3 pointA, Vector3 pointB, NxActor[] results)
        {
            if (results == null)
            {
                return (0);
            }

            if (pointA.x > pointB.x)
            {
                float temp = pointB.x;
                pointB.x = pointA.x;
                pointA.x = temp;
            }
            if (pointA.y > pointB.y)
            {
                float temp = pointB.y;
                pointB.y = pointA.y;
                pointA.y = temp;
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            Rect adabRect = new Rect();
            adabRect.min = pointA;
            adabRect.max = pointB;
            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                if (Owner == TestActor || TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }

                if (adabRect.Overlaps(WalkingNxActor.GetCollision2DRect()))
                {
                    if (resultLen > resultIdx)
                    {
                        results[resultIdx] = WalkingNxActor;
                        resultIdx++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (resultIdx);
        }
        
        /// <summary>
        /// Points A, B, C and D must go around the quad in order so that AB, BC, CD and DA are its
        /// edges.
        /// </summary>
        public static int OverlapAreaNonAllocExt(Vector3 pointA, Vector3 pointB, Vector3 pointC, Vector3 pointD, NxActor[] results, float minDepth, float maxDepth)
        {
            if (results == null)
            {
                return (0);
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            // The quad array is built once and passed by ref to every intersection test.
            Vector3[] quad = new Vector3[4] { pointA, pointB, pointC, pointD };

            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                if (TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }

                if (WalkingNxActor.Location.z <= minDepth || WalkingNxActor.Location.z >= maxDepth)
                {
                    continue;
                }

                Vector3 checkLoc = WalkingNxActor.Location;
                Rect rc = WalkingNxActor.GetCollision2DRect();

                // Each actor is tested as a box centered on its Location, reaching half the
                // collision rect's width to each side and the full rect height above and below.
                // With Location (0,0), width 2 and height 3, the corners are (-1,3), (1,3), (1,-3)
                // and (-1,-3).
                float collisionHalfWidth = rc.width * 0.5f;
                float collisionHeight = rc.height;
                Vector3 tlA = checkLoc + Vector3.left * collisionHalfWidth + Vector3.up * collisionHeight;
                Vector3 tlB = checkLoc + Vector3.right * collisionHalfWidth + Vector3.up * collisionHeight;
                Vector3 bbA = checkLoc + Vector3.right * collisionHalfWidth + Vector3.down * collisionHeight;
                Vector3 bbB = checkLoc + Vector3.left * collisionHalfWidth + Vector3.down * collisionHeight;

                // The corners are listed top-left, top-right, bottom-right, bottom-left, so they
                // go around the box in order as the quad check requires.
                if (!CheckRectRectIntersection(ref quad, tlA, tlB, bbA, bbB))
                {
                    continue;
                }
                
                if (resultLen > resultIdx)
                {
                    results[resultIdx] = WalkingNxActor;
                    resultIdx++;
                }
                else
                {
                    break;
                }
            }

            return (resultIdx);
        }
        
        /// <summary>
        /// Runs a separating axis test for two convex quads: each of the four edges of both quads
        /// is tried as a dividing line, and the quads intersect only if none of the eight separates
        /// them.
        /// </summary>
        private static bool CheckRectRectIntersection(ref Vector3[] quad1Points, Vector3 quad2A, Vector3 quad2B, Vector3 quad2C, Vector3 quad2D)
        {
            Vector3[] quad2Points = new Vector3[4] { quad2A, quad2B, quad2C, quad2D };

            // Each call passes an edge's two endpoints plus a third vertex of the same quad lying
            // off that edge, which tells the test which side is inside.
            if (DoAxisSeparationTest(quad1Points[0], quad1Points[1], quad1Points[2], quad2Points))//AB
            {
                return false;
            }

            if (DoAxisSeparationTest(quad1Points[0], quad1Points[3], quad1Points[2], quad2Points))//AD
            {
                return false;
            }
            if (DoAxisSeparationTest(quad1Points[3], quad1Points[2], quad1Points[0], quad2Points))//DC
            {
                return false;
            }
            if (DoAxisSeparationTest(quad1Points[2], quad1Points[1], quad1Points[0], quad2Points))//CB
            {
                return false;
            }

            if (DoAxisSeparationTest(quad2A, quad2B, quad2C, quad1Points))//AB
            {
                return false;
            }

            if (DoAxisSeparationTest(quad2A, quad2D, quad2C, quad1Points))//AD
            {
                return false;
            }
            if (DoAxisSeparationTest(quad2D, quad2C, quad2A, quad1Points))//DC
            {
                return false;
            }
            if (DoAxisSeparationTest(quad2C, quad2B, quad2A, quad1Points))//CB
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the line through x1 and x2 separates the shapes, meaning every point
        /// of the other quad lies on the opposite side from x3.
        /// </summary>
        private static bool DoAxisSeparationTest(Vector3 x1, Vector3 x2, Vector3 x3, Vector3[] otherQuadPoints)
        {
            Vector2 normal = x2 - x1;
            // Rotating the edge direction by 90 degrees gives its perpendicular. Its dot product
            // with a point's offset from x1 has a sign that gives the point's side; z is dropped.
            Vector2 normalNormal = new Vector2(-normal.y, normal.x);

            float D0 = normalNormal.x * (x3.x - x1.x) + normalNormal.y * (x3.y - x1.y);
            // A value of exactly 0 counts as positive, so whether touching shapes count as
            // overlapping depends on which side x3 falls.
            bool basePositive = D0 >= 0;

            for(int i = 0, len = otherQuadPoints.Length; i < len; i++)
            {
                float Ds = normalNormal.x * (otherQuadPoints[i].x - x1.x) + normalNormal.y * (otherQuadPoints[i].y - x1.y);
                bool sPositive = Ds >= 0;

                // For edge (0,0) to (1,0) the perpendicular is (0,1), and x3 at (0,1) gives D0 =
                // 1, which is positive. If all other points have y below 0, the loop finishes and
                // the edge separates; any point with y of 0 or more ends the test early with
                // false.
                if (sPositive == basePositive)
                {
                    return false;
                }
            }

            return true;
        }

        #region 圓
        public static int OverlapCircleNonAlloc(Vector3 point, float radius, NxActor[] results)
        {
            return OverlapCircleNonAlloc(point, radius, results, float.MinValue, float.MaxValue);
        }

        public static int OverlapCircleNonAlloc(Vector3 point, float radius, NxActor[] results, float minDepth)
        {
            return OverlapCircleNonAlloc(point, radius, results, minDepth, float.MaxValue);
        }

        /// <summary>
        /// The test is two separate axis checks, so the matched region is rectangular. It requires
        /// x within the radius plus the actor's GetCollisionRadius(), and y within a band that does
        /// not depend on the actor's size.
        /// </summary>
        public static int OverlapCircleNonAlloc(Vector3 point, float radius, NxActor[] results, float minDepth, float maxDepth)
        {
            if (results == null)
            {
                return (0);
            }

            int resultLen = results.Length;
            int resultIdx = 0;

            // The vertical band is half the radius plus HHTeamGame.WithinVerticalMeleeAttackRange,
            // so for a radius of 2 it is 1 plus that range.
            float VerticalScanRange = radius * 0.5f + HHTeamGame.WithinVerticalMeleeAttackRange;
            for (IActor TestActor = NxActor.AllActors; TestActor != null; TestActor = TestActor.NextActor)
            {
                if (TestActor.bDeleteMe || !TestActor.bProjTarget)
                {
                    continue;
                }

                NxActor WalkingNxActor = TestActor as NxActor;
                if (WalkingNxActor == null)
                {
                    continue;
                }
                
                // Distances are measured from the actor's Location, not its collision center.
                Vector3 CollCenter = WalkingNxActor.Location;
                if (CollCenter.z <= minDepth || CollCenter.z >= maxDepth)
                {
                    continue;
                }

                if (Mathf.Abs(point.x - CollCenter.x) < radius + WalkingNxActor.GetCollisionRadius() && Mathf.Abs(point.y - CollCenter.y) < VerticalScanRange)
                {
                    if (resultLen > resultIdx)
                    {
                        results[resultIdx] = WalkingNxActor;
                        resultIdx++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return (resultIdx);
        }
        #endregion
    }
}
