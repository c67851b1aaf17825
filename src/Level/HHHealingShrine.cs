/*
 * Heals pawns that enter a trigger area from a limited pool held in Health. Each heal takes the
 * smaller of the pawn's missing health and the remaining pool. Once the pool is empty, the
 * collider, this component and its nav obstacle are switched off.
 */
using System;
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
    [RequireComponent(typeof(PolyNavObstacle))]
    [ExecuteInEditMode()]
    public class HHHealingShrine : HHAreaInfoBase
    {
        [Tooltip("if true, heal all Pawn in this area.")]
        public bool bIgnoreTeam = false;
        [Tooltip("what team can spawn at this start")]
        [Range(0, 255)] public byte TeamNumber = 0;

        [Range(1, 10000)]
        public int Health = 0;

        private PolyNavObstacle Obstacle { get; set; }
        private NxTeamInfo TeamInfo { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (polyCollider != null)
            {
                polyCollider.isTrigger = true;
            }
            Obstacle = gameObject.GetComponent<PolyNavObstacle>();
            // A shrine set up with no pool starts disabled.
            if (Health <= 0)
            {
                polyCollider.enabled = false;
                enabled = false;
                Obstacle.enabled = false;
            }

            TeamInfo = NxSingleton<NxWorldInfo>.instance.GameInfo.GetTeam(TeamNumber);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (Health <= 0)
            {
                return;
            }
            HHGamePawn TouchedPawn = NxGetComponent<HHGamePawn>(GetRootTransform(other.gameObject.transform));
            if (TouchedPawn == null || TouchedPawn.bDeleteMe || TouchedPawn.Health <= 0 || !TouchedPawn.bProjTarget)
            {
                return;
            }
            if (bIgnoreTeam || (!bIgnoreTeam && NxSingleton<NxWorldInfo>.instance.GameInfo.OnSameTeam(TeamInfo, TouchedPawn)))
            {
                // Example: a pawn at 70 of 100 with a pool of 50 gets 30, leaving 20; a second
                // pawn at 10 of 100 then gets only 20 and empties the pool.
                int AddedHealth = TouchedPawn.HealthMax - TouchedPawn.Health;
                if (AddedHealth <= 0)
                {
                    return;
                }
                AddedHealth = Mathf.Min(AddedHealth, Health);
                Health -= AddedHealth;
                TouchedPawn.Health = Mathf.Clamp(TouchedPawn.Health + AddedHealth, 0, TouchedPawn.HealthMax);
                // The recovery is reported through the local player's network controller with the
                // recovery damage type.
                HHNetworkPlayer.LocalPC.NotifyRecovery(TouchedPawn, TouchedPawn.Controller, TouchedPawn.PelvisSocketLocation, AddedHealth, "HHDmgType_Recovery");
            }

            // Checked after every heal, so the shrine turns itself off as soon as the pool runs
            // out.
            if (Health <= 0)
            {
                polyCollider.enabled = false;
                enabled = false;
                Obstacle.enabled = false;
            }
        }

    }
}
