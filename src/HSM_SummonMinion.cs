/*
 * Spawns a fixed set of minions once per cast, driven by the skill's option string.
 * OnSkillInventoryUpdate parses the minion IDs, with optional levels and lifespans. It builds one
 * inactive replication info per minion under a generated ID and stores the IDs and stats in lists
 * that share the same index. The move can start only while minions are registered and none were
 * spawned in this activation. The first notify spawns every minion, reviving an inactive one or
 * resetting an active one and spawning it again. It then sets bMinionSpawned so later notifies do
 * nothing. Both start and end clear the flag again.
 */
using Telnolor.QuariTra;
namespace Telnolor.HiddenHeart
{
    using CYRATIA.Managed.Security;
    using Telnolor.Core;
    using Telnolor.Engine.Effects;
    using Telnolor.HiddenHeart.GameHUD;
    using Telnolor.HiddenHeart.SpineExtends;
    using Telnolor.HiddenHeart.Level;
    using Telnolor.Network;
    using Telnolor.Pool;
    using Spine;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class HSM_SummonMinion : HSM_Summon
    {
        /// <summary>
        /// 미니언 명수
        /// </summary>
        private int MinionIDCount = 0;

        /// <summary>
        /// 미니언 소환 시전 여부
        /// </summary>
        private bool bMinionSpawned = false;

        /// <summary>
        /// 미니언 ID들
        /// </summary>
        private List<long> MinionIDs = new List<long>();

        /// <summary>
        /// 미니언 유지 시간들
        /// </summary>
        private List<float> MinionLifeSpans = new List<float>();

        private List<cgt_CharacterInfo> MinionCharacterInfos = new List<cgt_CharacterInfo>();

        /// <summary>
        /// 의도적으로 무적 처리 해준다.
        /// </summary>
        public override bool bIsInvulnerable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneStun
        /// </summary>
        public override bool bImmuneStun
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockdown
        /// </summary>
        public override bool bImmuneKnockdown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockback
        /// </summary>
        public override bool bImmuneKnockback
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmunePowerDown
        /// </summary>
        public override bool bImmunePowerDown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// RequireTarget
        /// </summary>
        public override bool RequireTarget
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// AICommandClass
        /// </summary>
        public override Type AICommandClass
        {
            get
            {
                return typeof(HHAICmd_Skill_SummonMinion);
            }
        }

        public HSM_SummonMinion()
        {
        }
        
        /// <summary>
        /// OnSkillInventoryUpdate
        /// </summary>
        protected override void OnSkillInventoryUpdate()
        {
            base.OnSkillInventoryUpdate();

            // A missing archetype or option string makes the skill unusable, so it throws.
            if (null == thisSkillInventoryArchetype || string.IsNullOrEmpty(OptionObject))
            {
                throw new ArgumentNullException("OptionObject is null");
            }

            // MinionCID is mandatory, while MinionLevel and MinionLifeSpan are optional.
            if (!NxGameInfo.HasOption(OptionObject, "MinionCID"))
            {
                throw new ArgumentNullException("OptionObject is null");
            }

            var minionCids = NxGameInfo.ParseOption(OptionObject, "MinionCID");
            var MinionCIDs = HHHelper.ToIntArray(minionCids);

            int[] MinionLevels = null;
            // When levels are given, there must be one per minion ID or this throws. Without them,
            // each minion takes the owner's player level.
            if (NxGameInfo.HasOption(OptionObject, "MinionLevel"))
            {
                var minionLevels = NxGameInfo.ParseOption(OptionObject, "MinionLevel");
                MinionLevels = HHHelper.ToIntArray(minionLevels);

                if (null == MinionCIDs || null == MinionLevels || MinionCIDs.Length != MinionLevels.Length)
                {
                    throw new ArgumentNullException("MinionCIDs.Length != MinionLevels.Length");
                }
            }

            string sMinionLifeSpan = string.Empty;
            if (NxGameInfo.HasOption(OptionObject, "MinionLifeSpan"))
            {
                sMinionLifeSpan = NxGameInfo.ParseOption(OptionObject, "MinionLifeSpan");
                // Lifespans are appended to the list, and the resulting count must equal the
                // number of minion IDs.
                this.MinionLifeSpans.AddRange(HHHelper.ToFloatArray(sMinionLifeSpan));
                
                if (MinionCIDs.Length != this.MinionLifeSpans.Count)
                {
                    throw new ArgumentNullException("MinionCIDs.Length != MinionLifeSpans.Count");
                }
            }

            for (int Idx = 0, End = MinionCIDs.Length; Idx < End; ++Idx)
            {
                // Each minion's player ID is a 64-bit hash of a fresh GUID string.
                var GUID = System.Guid.NewGuid().ToString().GetInt64HashCode();
                // Minions take the owner's grade. CreatePlayerReplicationInfo also records the
                // minion's stats at the same index.
                var MinionInactivePRI = this.CreatePlayerReplicationInfo(GUID, MinionCIDs[Idx], null == MinionLevels ? HHPawnOwner.GetPlayerLevel() : MinionLevels[Idx], HHPawnOwner.GetGrade());
                if(null != MinionInactivePRI)
                {
                    this.MinionIDs.Add(GUID);
                }
            }

            // This count bounds the spawn loop in NotifyEvent and gates InternalCanDoSpecialMove.
            this.MinionIDCount = this.MinionIDs.Count;
        }

        /// <summary>
        /// InternalCanDoSpecialMove
        /// 스킬 사용 가능한 여부
        /// </summary>
        protected override bool InternalCanDoSpecialMove()
        {
            // The move is blocked when no minion was registered or when they were already spawned
            // in this activation.
            return base.InternalCanDoSpecialMove() && 0 < MinionIDCount && !bMinionSpawned;
        }

        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            if (bMinionSpawned)
            {
                return;
            }

            // Without configured lifespans, 0 is passed to SpawnPawn for every minion.
            var HasMinionLifeSpan = 0 < MinionLifeSpans.Count;

            for (int Idx = 0; Idx < MinionIDCount; ++Idx)
            {
                // An inactive entry, either never spawned or released, is reset to one life. Its
                // stats are restored from the stored character info before it spawns at the
                // owner's location.
                HHPlayerReplicationInfo MinionPRI = NxPlayerReplicationInfo.FindInactivePRI(MinionIDs[Idx]) as HHPlayerReplicationInfo;

                if (null != MinionPRI)
                {
                    MinionPRI.bOutOfLives = false;
                    MinionPRI.NumLives = 1;
                    MinionPRI.StartTime = (int)Time.realtimeSinceStartup;
                    MinionPRI.HealthPoint = MinionCharacterInfos[Idx].HP;
                    MinionPRI.Health = MinionCharacterInfos[Idx].HP;
                    MinionPRI.HealthMax = MinionCharacterInfos[Idx].HP;
                    MinionPRI.AttackPower = MinionCharacterInfos[Idx].ATK;
                    MinionPRI.PhysicsDefensePower = MinionCharacterInfos[Idx].PDEF;
                    MinionPRI.MagicDefensePower = MinionCharacterInfos[Idx].MDEF;
                    MinionPRI.CriticalChanceRate = MinionCharacterInfos[Idx].CRI;
                    MinionPRI.CriticalDamageMultiplier = MinionCharacterInfos[Idx].CDMG;
                    MinionPRI.EvasionRate = MinionCharacterInfos[Idx].AGI;
                    MinionPRI.MovementSpeed = MinionCharacterInfos[Idx].MSPD;
                    NxSingleton<HHLevelManager>.instance.SpawnPawn(MinionPRI, AIOwner, HHPawnOwner.Location, HasMinionLifeSpan ? (float)MinionLifeSpans[Idx] : 0f);
                }
                else
                {
                    // An active minion is recycled. A living pawn not already dying gets a tiny
                    // LifeSpan so it expires almost at once. The controller is then detached from
                    // both the pawn and the PRI before the same reset and respawn.
                    MinionPRI = NxPlayerReplicationInfo.FindActivePRI(MinionIDs[Idx]) as HHPlayerReplicationInfo;
                    if (null != MinionPRI && null != MinionPRI.Controller)
                    {
                        if (!MinionPRI.Controller.IsDead() && null != MinionPRI.Controller.Pawn && !MinionPRI.Controller.Pawn.bPlayDeath)
                        {
                            MinionPRI.Controller.Pawn.LifeSpan = 0.0001f;
                        }

                        MinionPRI.Controller.UnPossess();
                        MinionPRI.Controller.PlayerReplicationInfo = null;
                        MinionPRI.Controller = null;

                        MinionPRI.bOutOfLives = false;
                        MinionPRI.NumLives = 1;
                        MinionPRI.StartTime = (int)Time.realtimeSinceStartup;
                        MinionPRI.HealthPoint = MinionCharacterInfos[Idx].HP;
                        MinionPRI.Health = MinionCharacterInfos[Idx].HP;
                        MinionPRI.HealthMax = MinionCharacterInfos[Idx].HP;
                        MinionPRI.AttackPower = MinionCharacterInfos[Idx].ATK;
                        MinionPRI.PhysicsDefensePower = MinionCharacterInfos[Idx].PDEF;
                        MinionPRI.MagicDefensePower = MinionCharacterInfos[Idx].MDEF;
                        MinionPRI.CriticalChanceRate = MinionCharacterInfos[Idx].CRI;
                        MinionPRI.CriticalDamageMultiplier = MinionCharacterInfos[Idx].CDMG;
                        MinionPRI.EvasionRate = MinionCharacterInfos[Idx].AGI;
                        MinionPRI.MovementSpeed = MinionCharacterInfos[Idx].MSPD;

                        var MinionPawn = NxSingleton<HHLevelManager>.instance.SpawnPawn(MinionPRI, AIOwner, HHPawnOwner.Location, HasMinionLifeSpan ? (float)MinionLifeSpans[Idx] : 0f);
                        // The teleport effect is shown only when a pawn was actually spawned. Its
                        // size multiplier equals the pawn's 2D collision width.
                        var Emitter = null == MinionPawn ? null : NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_DonutTeleporter");

                        if (null != Emitter)
                        {
                            Emitter.transform.position = MinionPawn.Location;
                            Emitter.startSizeMultiplier = MinionPawn.CollisionSize2D.x / 1.0f;
                            Emitter.SetOwner(MinionPawn);
                            Emitter.ActivateSystem();
                        }
                    }
                }
            }

            // Set after the loop even if some IDs were found in neither list, so a cast spawns at
            // most once.
            bMinionSpawned = true;
        }

        /// <summary>
        /// SpecialMoveStarted
        /// </summary>
        /// <param name="bForced"></param>
        /// <param name="PrevMove"></param>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            bMinionSpawned = false;
            base.SpecialMoveStarted(bForced, PrevMove);
        }

        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            bMinionSpawned = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        private HHPlayerReplicationInfo CreatePlayerReplicationInfo(long PlayerID, int MinionCID, int MinionLevel, int MinionGrade)
        {
            // Stats come from the character calculator for this ID, level and grade. They are
            // appended to MinionCharacterInfos, which NotifyEvent indexes the same way as
            // MinionIDs.
            var CharStat        = HHGameHUDHelper.GetCharStatCalculator(MinionCID, MinionLevel, MinionGrade);
            MinionCharacterInfos.Add(CharStat);

            HHPlayerReplicationInfo result = ScriptableObject.CreateInstance<HHPlayerReplicationInfo>();
            result.PlayerID                 = PlayerID;
            result.IsBoss                   = false;
            result.CID                      = CharStat.CID;
            result.PlayerLevel              = MinionLevel;
            result.HealthPoint              = CharStat.HP;
            result.Health                   = CharStat.HP;
            result.HealthMax                = CharStat.HP;
            result.AttackPower              = CharStat.ATK;
            result.PhysicsDefensePower      = CharStat.PDEF;
            result.MagicDefensePower        = CharStat.MDEF;
            result.HasTreasureBoxType       = TreasureBoxType.None;
            result.TreasureBoxUID           = 0;
            // The minion is placed on the owner's team.
            result.SetTeam(HHPawnOwner.GetTeam());
            result.PlayerName               = CharStat.Name;
            result.CriticalChanceRate       = CharStat.CRI;
            result.CriticalDamageMultiplier = CharStat.CDMG;
            result.EvasionRate              = CharStat.AGI;
            result.MovementSpeed            = CharStat.MSPD;

            // Registered as inactive, so NotifyEvent finds it by PlayerID through FindInactivePRI.
            NxPlayerReplicationInfo.AddInactivePRI(result);

            return result;
        }
    }
}
