/*
 * Deals repeated damage from a level area while the match is in progress. Enabling starts a
 * coroutine that, every DamageEventTimer seconds, walks the global actor list and applies
 * DamageAmount with myDamageType to each undeleted projectile target that passes the team filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Message;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Level
{
    public class HHDamageArea : HHAreaInfoBase
    {
        [Range(1, 1000)][Tooltip("Damage Amount per DamageEventTimer")]
        public int DamageAmount = 0;

        [Tooltip("if true, give a damage all Pawn.")]
        public bool bIgnoreTeam = false;
        [Tooltip("what team can spawn at this start")]
        [Range(0, 255)] public byte TeamNumber = 0;

        [Tooltip("damage type. magic or physic")]
        public string myDamageType = "HHDmgType_Magic";

        [Range(0.01f, 5)][Tooltip("give Damage per this time.")]
        public float DamageEventTimer = 1.0f;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Stopping first keeps a re-enable from leaving two damage loops running at once.
            StopAllCoroutines();

            StartCoroutine(TakeDamage(NxSingleton<NxWorldInfo>.instance.GameInfo));
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        IEnumerator TakeDamage(NxGameInfo GameInfo)
        {
            while (true)
            {
                // Outside a running match the loop waits a single frame and checks again, instead
                // of waiting the full interval.
                if (!GameInfo.MatchIsInProgress())
                {
                    yield return null;
                    continue;
                }

                NxTeamInfo TeamInfo = NxSingleton<NxWorldInfo>.instance.GameInfo.GetTeam(TeamNumber);

                IActor Iter = NxActor.AllActors;
                while (Iter != null)
                {
                    if (!Iter.bDeleteMe && Iter.bProjTarget)
                    {
                        NxActor HitActor = Iter as NxActor;
                        if (HitActor != null)
                        {
                            // With bIgnoreTeam off, only actors that OnSameTeam places on
                            // TeamNumber's team are hit.
                            if (bIgnoreTeam || (!bIgnoreTeam && GameInfo.OnSameTeam(TeamInfo, Iter)))
                            {
                                NxActor.NxHitInfo DamageInfo = new NxActor.NxHitInfo();
                                DamageInfo.collider = null;
                                // The hit normal points from the actor toward the area, while the
                                // momentum passed below points away from it, scaled by 100.
                                DamageInfo.normal = (Location - HitActor.Location).normalized;
                                DamageInfo.point = Vector3.zero;
                                DamageInfo.OptionObject = null;
                                HitActor.TakeDamage(DamageAmount, null, DamageInfo.point, (HitActor.Location - Location) * 100.0f, myDamageType, null, ref DamageInfo);
                            }
                        }
                    }
                    Iter = Iter.NextActor;
                }
                // The interval wait comes after a full pass, so one pass runs per DamageEventTimer
                // seconds.
                yield return new WaitForSeconds(DamageEventTimer);
            }
        }
    }
}
