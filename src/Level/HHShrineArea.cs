/*
 * Applies up to two timed status effects to pawns in a trigger area. In play mode, enabling looks
 * up each configured CuriousSkillType in the archetype data, builds a timed inventory archetype
 * for each whose mapping class is not a damage type, and chains them. Pawns that enter or stay in
 * the area and pass the team filter receive that chain through CreateTimedInventory.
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
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.Level
{
    [RequireComponent(typeof(PolyNavObstacle))]
    [ExecuteInEditMode()]
    public class HHShrineArea : HHAreaInfoBase
    {
        [Tooltip("if true, give a shrine effect all Pawn.")]
        public bool bIgnoreTeam = false;
        [Range(0, 255)][Tooltip("what team can spawn at this start")]
        public byte TeamNumber = 0;

        [Tooltip("상태이상1")]
        public CuriousSkillType CuriousType;
        [Range(0, 100)][Tooltip("상태이상1 적용%")]
        public int ApplyValue = 0;
        [Range(0, 100)][Tooltip("상태이상1 유지 시간")]
        public int KeepTime = 0;

        [Tooltip("상태이상2")]
        public CuriousSkillType CuriousType2;
        [Range(0, 100)][Tooltip("상태이상2 적용%")]
        public int ApplyValue2 = 0;
        [Range(0, 100)][Tooltip("상태이상2 유지 시간")]
        public int KeepTime2 = 0;

        private PolyNavObstacle Obstacle { get; set; }
        private NxTeamInfo TeamInfo { get; set; }

        private HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype = null;

        /// <summary>
        /// Pushes the new item onto the front of the chain, so the last item added becomes the
        /// head.
        /// </summary>
        public void AddTimedInventoryArchetype(HHSkillInventory.TimedInventoryArchetype newItem)
        {
            if (timedInventoryArchetype == null)
            {
                timedInventoryArchetype = newItem;
            }
            else
            {
                newItem.Next = timedInventoryArchetype;
                timedInventoryArchetype = newItem;
            }

        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (polyCollider != null)
            {
                polyCollider.isTrigger = true;
            }
            Obstacle = gameObject.GetComponent<PolyNavObstacle>();

            // TeamInfo is resolved once on enable from TeamNumber and is used by both trigger
            // handlers.
            TeamInfo = NxSingleton<NxWorldInfo>.instance.GameInfo.GetTeam(TeamNumber);

            // Effect lookup runs only in play mode, so editing the area does not build the chain.
            if (Application.isPlaying)
            {
                cgt_CuriousSkillClassMappingInfo item = null;
                HHArchetypeDataManager ardManager = NxSingleton<HHArchetypeDataManager>.instance;

                //두번째 상태이상 처리
                item = ardManager.GetCuriousSkillClassMappingInfo((int)CuriousType2);
                // Mapping classes containing HHDmgType are skipped, so damage types never enter
                // the chain.
                if (item != null && item.MappingClass.IndexOf("HHDmgType") == -1)
                {
                    HHSkillInventory.TimedInventoryArchetype item2 = new HHSkillInventory.TimedInventoryArchetype(item.MappingClass, ApplyValue2, KeepTime2, string.Empty, (int)CuriousType2);
                    AddTimedInventoryArchetype(item2);
                }

                //첫번째 상태이상 처리
                item = ardManager.GetCuriousSkillClassMappingInfo((int)CuriousType);
                // The second effect is added before the first, so when both are valid the chain
                // runs first effect, then second, matching the field order.
                if (item != null && item.MappingClass.IndexOf("HHDmgType") == -1)
                {
                    HHSkillInventory.TimedInventoryArchetype item2 = new HHSkillInventory.TimedInventoryArchetype(item.MappingClass, ApplyValue, KeepTime, string.Empty, (int)CuriousType);
                    AddTimedInventoryArchetype(item2);
                }

                //아무런 효과가 없을때는 꺼준다.
                if (timedInventoryArchetype == null)
                {
                    polyCollider.enabled = false;
                    enabled = false;
                    Obstacle.enabled = false;
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            HHGamePawn TouchedPawn = NxGetComponent<HHGamePawn>(GetRootTransform(other.gameObject.transform));
            // Dead, deleted or untargetable pawns, and objects without an HHGamePawn at their
            // root, are ignored.
            if (TouchedPawn == null || TouchedPawn.bDeleteMe || TouchedPawn.Health <= 0 || !TouchedPawn.bProjTarget)
            {
                return;
            }

            if (bIgnoreTeam || (!bIgnoreTeam && NxSingleton<NxWorldInfo>.instance.GameInfo.OnSameTeam(TeamInfo, TouchedPawn)))
            {
                // The whole chain is passed by its head; with bIgnoreTeam off, only pawns on
                // TeamNumber's team receive it.
                TouchedPawn.CreateTimedInventory(timedInventoryArchetype);
            }
        }

        void OnTriggerStay2D(Collider2D other)
        {
            HHGamePawn TouchedPawn = NxGetComponent<HHGamePawn>(GetRootTransform(other.gameObject.transform));
            if (TouchedPawn == null || TouchedPawn.bDeleteMe || TouchedPawn.Health <= 0 || !TouchedPawn.bProjTarget)
            {
                return;
            }

            if (bIgnoreTeam || (!bIgnoreTeam && NxSingleton<NxWorldInfo>.instance.GameInfo.OnSameTeam(TeamInfo, TouchedPawn)))
            {
                // Stay repeats the enter call on every physics step the pawn remains inside, so
                // the effects are handed out again each time.
                TouchedPawn.CreateTimedInventory(timedInventoryArchetype);
            }
        }

    }
}
