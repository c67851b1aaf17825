/*
 * Drives one possessed game pawn for AI and player-flagged characters, and holds the targeting,
 * timing, spot-finding and command-queue logic for it. Possess caches the pawn, its skill flags
 * and an attack interval derived from ASPD and difficulty, starts a 1/30 s coroutine that calls
 * OnAICommandUpdate, and enters the walking state. Each fixed update forwards movement to the
 * current HHAIControllerStateMachine and syncs the controller's location to the pawn. Sight ticks,
 * hit notifications and squad callbacks feed SetEnemy. Spot searches test candidate points with
 * CanReachDestination, which consults PolyNav2D and a static registry of reserved goals that every
 * controller shares. Commands enter through Order, which pushes, overrides or reserves them.
 */
using System.Collections.Generic;
using UnityEngine;
using Telnolor.PolyNav2D;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;

using System;
using System.Collections;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// Most members pass straight through to myGamePawn and fall back to false, 0 or null when no
    /// pawn is possessed. Positions use z as the depth coordinate, and the code copies z into y
    /// before any nav-mesh or reachability test.
    /// </summary>
    public class HHAIController : NxAIController
    {
        #region Field
        [HideInInspector]//! 내 적
        public HHGamePawn MyEnemy = null;
        /// <summary>
        /// Countdown in seconds until the next basic attack is due. UpdateAttackCounter lowers it
        /// and reports readiness once it reaches zero or below; ResetAttackCounter refills it from
        /// AttackCounterInterval plus jitter.
        /// </summary>
        [NonSerialized, HideInInspector]//! 공격간격
        public float AttackCounter = 0.0f;
        // 소환수 squad 포함 (본인 제외)
        public NxLinkedList<NxGamePawn> SummonedSquad = null;

        /// <summary>
        /// Holds the skill most recently picked by SpellSkill or one of the Spell* helpers. Each
        /// attempt overwrites it, whether or not a skill is found.
        /// </summary>
        protected HHSkillInventory cachedReadySkill = null;
        /// <summary>
        /// SpellBuff, SpellDebuff, SpellAttackMagic and SpellSummon refuse to cast the skill stored
        /// here again, so the same skill is not chosen twice in a row by those paths. SpellHeal
        /// writes it but does not check it.
        /// </summary>
        protected HHSkillInventory lastSpelledSkill = null;

        /// <summary>
        /// UnPossess copies this back into WalkingState, so a state override set for one pawn does
        /// not carry over to the next one possessed.
        /// </summary>
        object DefaultWalkingState = NxControllerStateMachine.EControllerState.RecoverPhysics;
        #endregion

        #region Cached Internal Field
        /// <summary>
        /// Scratch result reused by TryToFarAwayFromEnemy and FindSpotFarAwayFromEnemy, so that no
        /// new vector is kept per call.
        /// </summary>
        protected Vector3 destinationPos = Vector3.zero;
        /// <summary>
        /// Shared scratch point for the instance spot searches. FindBestSpotForAttackInternal,
        /// FindEmptySpot and the instance FindBestSpotForAttackHelper all read and write it in
        /// place, so a caller must seed it before calling the helper and must copy the result
        /// before starting another search.
        /// </summary>
        protected Vector3 findSpotHelper = Vector3.zero;
        /// <summary>
        /// Base seconds between basic attacks. It stays 0.65 until Possess recomputes it from the
        /// pawn's ASPD.
        /// </summary>
        protected float AttackCounterInterval = 0.65f;
        /// <summary>
        /// A single route object reused by the entrance, exit and single-point scripted moves. Each
        /// of them overwrites its fields and assigns it to RouteList, so a new call replaces a
        /// route that is still in use.
        /// </summary>
        protected HHRoute cachedRoute = new HHRoute();

        /// <summary>
        /// Static registry shared by all controllers. It maps each registered pawn to the goal it
        /// is moving toward. Only pawns added through AddPawn are tracked, because SetGoalLocation
        /// updates only keys that already exist.
        /// </summary>
        private static Dictionary<HHGamePawn, Vector3> msReservedGoal = new Dictionary<HHGamePawn, Vector3>();
        #endregion

        protected override Type PlayerReplicationInfoClass { get { return typeof(HHPlayerReplicationInfo); } }
        //! 내(Player) Controller 인가?
        public virtual bool bCotrolledByMe { get { return false; } }
        //! Controller가 제어중인 Pawn
        public HHGamePawn myGamePawn { get; protected set; }

        //! PlayerReplicationInfo
        public HHPlayerReplicationInfo myPRI { get; set; }

        //! 현재 스쿼드
        public HHSquadAI mySquadAI { get { return Squad as HHSquadAI; } }

        //! 마지막에 본 플레이어를 저장해 놓습니다.
        public NxGamePawn SeenPlayer { get; set; }

        //! 전투 관련 정보
        public HHGame GameInfo { get; private set; }

        //! 일반 공격 가능 여부
        public bool ToggleAIAttack
        {
            get
            {
                // Basic attacks need a possessed pawn whose own ToggleAIAttack flag is set.
                return myGamePawn != null && myGamePawn.ToggleAIAttack;
            }
        }

        //! 스킬 공격 가능 여부
        public bool ToggleAISkillAttack
        {
            get
            {
                // Skill attacks are allowed only while the pawn carries no skill restriction,
                // meaning its restriction type is exactly None.
                return myGamePawn != null &&
                       myGamePawn.bCanNotBeUsedSkill == CommonConstant.ECanNotBeUsedSkillType.ECanNotBeUsedSkillType_None;
            }
        }

        /// <summary>
        /// Falls back to 0 when no replication info is attached, so a caller cannot tell that case
        /// from a real slot 0.
        /// </summary>
        public byte GetSlotIndex()
        {
            if (myPRI != null)
            {
                return myPRI.SlotIndex;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when there is no replication info.
        /// </summary>
        public int GetCID()
        {
            if (myPRI != null)
            {
                return myPRI.CID;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when there is no replication info, which matches grade value 0.
        /// </summary>
        public int GetCharacterGrade()
        {
            if (myPRI != null)
            {
                return myPRI.Grade;
            }
            return 0;
        }

        /// <summary>
        /// Tells the base controller to build HHAIControllerStateMachine, which PlayerMove and
        /// ProcessMove later cast currentState to.
        /// </summary>
        public override Type StateMachineBehaviourExClass { get { return typeof(HHAIControllerStateMachine); } }

        #region Unity Messages
        /// <summary>
        /// Sets an initial attack countdown before any pawn is possessed. Possess recomputes both
        /// the interval and the counter.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            // Non-players divide by GameInfo.GameDifficulty just below, so this cast must produce
            // an HHGame for them.
            GameInfo = NxWorldInfo.instance.GameInfo as HHGame;

            // Players keep the unscaled interval. Other controllers divide it by difficulty: at
            // difficulty 2 the default 0.65 becomes 0.325, and with the ±0.25 jitter that gives
            // roughly 0.075 to 0.575 s.
            if (bIsPlayer)
            {
                AttackCounter = AttackCounterInterval + NxWorldInfo.Random.Range(-0.25f, 0.25f);
            }
            else
            {
                AttackCounter = AttackCounterInterval / GameInfo.GameDifficulty + NxWorldInfo.Random.Range(-0.25f, 0.25f);
            }
        }

        protected override void OnStart()
        {
            // Set before base.OnStart runs, so the base start logic already sees the 0.3 s sight
            // interval.
            SightCounterInterval = 0.3f;

            base.OnStart();
            // Read again from WorldInfo, in case the game object was not yet available during
            // OnAwake.
            GameInfo = WorldInfo.GameInfo as HHGame;
        }

        public override void OnPreDestroy()
        {
            // The PRI and pawn references are dropped before the base teardown runs.
            myPRI = null;
            myGamePawn = null;

            base.OnPreDestroy();
        }

        public override void OnDestroy()
        {
            // Also drops the command chain, so no command keeps this controller reachable after
            // destruction.
            myPRI = null;
            myGamePawn = null;
            CommandList = null;

            base.OnDestroy();
        }
        #endregion

        #region 소환수 
        /// <summary>
        /// Set when this controller drives a summoned pawn. A non-null value is what makes
        /// isSummonedController true.
        /// </summary>
        public HHAIController MasterController { get; set; }

        public bool isSummonedController { get { return MasterController != null; } }

        /// <summary>
        /// Registers a summon under this controller. Its controller joins this controller's squad,
        /// and its pawn is appended to SummonedSquad, which CanSummonSkill checks to block further
        /// summons.
        /// </summary>
        public void AddSummonedSquad(NxGamePawn SummonedPawn)
        {
            if (SummonedPawn != null)
            {
                if (Squad != null && SummonedPawn.Controller != null)
                {
                    Squad.AddBot(SummonedPawn.Controller as NxAIController);
                }
                // NxLinkedList.Add returns the list, and the result is stored back, so the field
                // is created or extended through this assignment.
                SummonedSquad = SummonedSquad.Add(SummonedPawn);
            }
        }

        /// <summary>
        /// Reverses AddSummonedSquad. Squad removal needs a squad and a controller, but the pawn
        /// leaves SummonedSquad in any case.
        /// </summary>
        public void RemoveSummonedSquad(NxGamePawn SummonedPawn)
        {
            if (SummonedPawn != null && Squad != null && SummonedPawn.Controller != null)
            {
                Squad.RemoveBot(SummonedPawn.Controller as NxAIController);
            }

            SummonedSquad = SummonedSquad.Remove(SummonedPawn);
        }

        /// <summary>
        /// A summon first hands its PRI back as inactive and detaches from its master. After that
        /// the usual death handling runs only if the dying pawn is the one this controller
        /// possesses.
        /// </summary>
        public override void PawnDied(NxGamePawn inPawn)
        {
            if (MasterController != null)
            {
                NxPlayerReplicationInfo.AddInactivePRI(PlayerReplicationInfo);

                MasterController.RemoveSummonedSquad(inPawn);
                MasterController = null;
            }

            // Pending commands are discarded for any death report, even one about another pawn.
            CommandList = null;

            if (inPawn != Pawn)
            {
                return;
            }

            if (Pawn != null)
            {
                // The controller location is synced to the pawn's last position before it is
                // unpossessed, so it stays where the pawn died.
                SetLocation(Pawn.Location);
                Pawn.UnPossessed();
            }

            Pawn = null;
            Enemy = null;

            // The controller moves to the dead state only while play continues. When the game has
            // ended it stays in its end-of-game state.
            if (!GamePlayEndedState())
            {
                GotoState(DeadStateName);
            }

            // A leader that dies hands leadership on, so the squad is not left leaderless.
            if (Squad != null && this == Squad.SquadLeader)
            {
                Squad.PickNewLeader();
            }

            SeenPlayer = null;
            myGamePawn = null;
        }

        #endregion

        protected override void OnFixedUpdate(float deltaTime)
        {
            // Copies the pawn's time dilation so that controller timers run at the pawn's speed.
            // Without a pawn the previous value is kept.
            CustomTimeDilation = Pawn != null ? Pawn.CustomTimeDilation : CustomTimeDilation;

            base.OnFixedUpdate(deltaTime);

            // Runs after the base update, so the state's movement step sees timers that were
            // already advanced this frame.
            PlayerMove(deltaTime);

            // 서버로 Pawn 정보를 Sync 합니다.
            if (Pawn != null)
            {
                // Keeps the controller's Location equal to the pawn's. ReachedDestination relies
                // on this when it treats Location as the pawn's previous point.
                SetLocation(Pawn.Location);
            }
        }
        /// <summary>
        /// A timed sight check. When SightCounter drops below zero it rechecks the enemy, announces
        /// this pawn if it is alive, and reschedules.
        /// </summary>
        protected override void UpdateSight(float deltaTime)
        {
            // A pawn parked outside the world neither sees nor is seen, and its timer is frozen.
            if (AtOutsideOfWorld())
            {
                return;
            }

            if (SightCounter < 0.0f)
            {
                CheckEnemyVisible();
                if (Pawn != null &&
                     !Pawn.bDeleteMe && Pawn.Health > 0)
                {
                    ShowSelf();
                }
                // Reschedules with jitter as 0.75×interval plus 0.5×interval times a random value.
                // With a 0.3 s interval and a value of 0.5 that is 0.225 + 0.075 = 0.3 s. Adding
                // rather than assigning keeps any overshoot below zero.
                SightCounter += 0.75f * (SightCounterInterval) + 0.5f * (SightCounterInterval) * NxWorldInfo.Random.value;
            }

            // The subtraction runs every tick, so the counter is already negative by the time the
            // check above fires.
            SightCounter = SightCounter - deltaTime;
        }

        public void PlayerMove(float DeltaTime)
        {
            // The as-cast only succeeds for HHAIControllerStateMachine states, so other state
            // types get no movement step.
            if (currentState as HHAIControllerStateMachine)
                (currentState as HHAIControllerStateMachine).PlayerMove(DeltaTime);
        }

        /// <summary>
        /// Forwards a movement step to the current state, which takes the acceleration and rotation
        /// by reference.
        /// </summary>
        public void ProcessMove(float DeltaTime, Vector3 NewAccel, Vector3 DeltaRot)
        {
            if (currentState != null)
                (currentState as HHAIControllerStateMachine).ProcessMove(DeltaTime, ref NewAccel, ref DeltaRot);
        }

        #region Pawn Control
        public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
        {
            // Makes the controller visible in the hierarchy again, reversing the hiding done by
            // UnPossess.
            gameObject.hideFlags = HideFlags.None;

            // The base call runs first so that Pawn is assigned before anything below reads it.
            base.Possess(inPawn, bVehicleTransition);


            myGamePawn = inPawn as HHGamePawn;

            #region 스킬 종류에 따른 캐시
            // Skill availability is cached once per pawn. Call UpdateSkillInventory when the
            // pawn's skills change later, or the Spell* helpers will act on stale flags.
            bHasAttackSkills = HasAttackSkills();
            bHasBuffSkills = HasBuffSkills();
            bHasDebuffSkills = HasDebuffSkills();
            bHasHealSkill = HasHealSkill();
            bHasSummonSkill = HasSummonSkill();
            #endregion

            if (myGamePawn != null &&
                myGamePawn.thisCharacterInfoArchetype != null)
            {
                if (bIsPlayer)
                {
                    // The interval scales linearly with ASPD: ASPD 20 gives 0.66 s between attacks
                    // for players. Non-players divide by difficulty, so the same ASPD at
                    // difficulty 2 gives 0.33 s.
                    AttackCounterInterval = myGamePawn.thisCharacterInfoArchetype.ASPD * 0.033f;
                }
                else
                {
                    AttackCounterInterval = myGamePawn.thisCharacterInfoArchetype.ASPD * 0.033f / GameInfo.GameDifficulty;
                }
            }

            // Starts the counter from the new interval and resets the sight timer to a full
            // interval.
            ResetAttackCounter();

            SightCounter = SightCounterInterval;

            //! 바로 공격이 될수 있도록 하자.
            AttackCounter += 1.0f;

            //! 바로 SetNetCellLocationGoalTo()을 호출할수 있도록 하자.
            SetLocationAndRotation(Pawn.Location, Pawn.Rotation);

            //! Possess 되는 pawn에 따라서 명령 수행 가능 여부가 결정되므로 각 pawn에 대해 Coroutine을 처리 해준다.
            if (OnAICommandUpdateCoroutine != null)
            {
                // Stops the coroutine left from the previous pawn, so only one command loop runs
                // per controller.
                StopCoroutine(OnAICommandUpdateCoroutine);
                OnAICommandUpdateCoroutine = null;
            }
            // A new command loop is started for the newly possessed pawn.
            OnAICommandUpdateCoroutine = StartCoroutine(OnAICommandUpdate());


            // The entrance scene is pushed on top of the walking state, so the pawn walks normally
            // once the scene pops.
            GotoState(WalkingState);

            // Possess ends by playing the entrance scene for this controller's slot.
            PlayPlayerEnteranceScene(GetSlotIndex());
        }

        //! Pawn 차출 작업
        public override void UnPossess()
        {
            // Detaches from the master while Pawn is still set, because the base unpossess clears
            // it.
            if (MasterController != null)
            {
                MasterController.RemoveSummonedSquad(Pawn);
                MasterController = null;
            }

            // Hides the idle controller in the hierarchy until the next Possess.
            gameObject.hideFlags = HideFlags.HideInHierarchy;

            myGamePawn = null;
            base.UnPossess();

            //! Possess 되는 pawn에 따라서 명령 수행 가능 여부가 결정되므로 각 pawn에 대해 Coroutine을 중지시킨다.
            if (OnAICommandUpdateCoroutine != null)
            {
                // Without a pawn the command loop has nothing to drive, so it is stopped.
                StopCoroutine(OnAICommandUpdateCoroutine);
                OnAICommandUpdateCoroutine = null;
            }

            // The controller is parked as Inactive, and WalkingState is reset for whichever pawn
            // comes next.
            GotoState(NxControllerStateMachine.EControllerState.Inactive);
            WalkingState = DefaultWalkingState;
        }
        #endregion

        #region Coroutine
        Coroutine OnAICommandUpdateCoroutine { get; set; }

        /// <summary>
        /// Ticks commands roughly 30 times a second. It passes the fixed 1/30 s step rather than
        /// the measured time. WaitForSeconds runs on scaled time, so the loop slows with
        /// Time.timeScale and stalls when the scale is 0.
        /// </summary>
        IEnumerator OnAICommandUpdate()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.033333335f);

                OnAICommandUpdate(0.033333335f);
            }
        }
        #endregion
        #region 등장 연출
        /// <summary>
        /// A summon with its own entrance animation plays it directly. A walk-in character without
        /// one is first moved off-screen and given a one-second route back to its spawn point. Any
        /// other case pushes no entrance state.
        /// </summary>
        public virtual void PlayPlayerEnteranceScene(int SlotIndex)
        {
            if (isSummonedController && HasEnteranceAnimation())
            {
                PushState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene);
            }
            else if (myPRI.PawnAppearanceType == HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn)
            {
                // The orthographic size times the aspect ratio is half the camera's view width.
                // The pawn is shifted that far outward, away from the level's centre. With size 5
                // and aspect 1.6 the shift is 8, so a pawn spawned at x = -3 left of a centre at 0
                // starts at x = -11.
                if (!HasEnteranceAnimation())
                {
                    Vector3 pawnLocation = Pawn.Location;

                    float width = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;

                    Vector3 boundsCenter = HHLevelManager.GetBoundsCenter();

                    float x = pawnLocation.x;

                    //카메라 넘어갈 때
                    if (pawnLocation.x < boundsCenter.x)
                    {
                        x -= width;
                    }
                    else
                    {
                        x += width;
                    }

                    Pawn.SetLocation(new Vector3(x, pawnLocation.y, pawnLocation.z));
                    // Controller location is resynced right away, so the route starts from the
                    // off-screen point.
                    Location = Pawn.Location;

                    cachedRoute.Duration = 1.0f;
                    cachedRoute.NextSpot = null;
                    // The route target is the original spawn location, reached over a duration of
                    // 1 s.
                    cachedRoute.Spot = pawnLocation;
                    RouteList = cachedRoute;
                }

                // Pushed for every walk-in, whether or not the off-screen route was set up.
                PushState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene);
            }
        }
        #endregion

        #region 퇴장 연출 
        /// <summary>
        /// Without an exit animation the pawn is routed off the nearer screen edge. If it is
        /// already beyond that edge, the method returns without pushing the exit state.
        /// </summary>
        public virtual void PlayPlayerExitScene(int SlotIndex)
        {
            if (!HasExitAnimation())
            {
                Vector3 pawnLocation = Pawn.Location;

                float width = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;

                Vector3 boundsCenter = HHLevelManager.GetBoundsCenter();

                //카메라 넘어갈 때
                if (pawnLocation.x < boundsCenter.x)
                {
                    // Already more than half a view width left of centre, so it is off-screen and
                    // there is nothing to play.
                    if (pawnLocation.x < boundsCenter.x - width)
                        return;

                    // The target lies past the left edge plus a 1.5 pixel-perfect-unit margin.
                    // With centre 0, half width 8 and the pawn at x = -3, the target is -11 minus
                    // the margin.
                    pawnLocation.x -= width + HHGame.MakeUU2PixelPerfectUU * 1.5f;
                }
                else
                {
                    if (pawnLocation.x > boundsCenter.x + width)
                        return;

                    pawnLocation.x += width + HHGame.MakeUU2PixelPerfectUU * 1.5f;
                }

                cachedRoute.Duration = 1.0f;
                cachedRoute.NextSpot = null;
                cachedRoute.Spot = pawnLocation;
                RouteList = cachedRoute;
            }
            // Reached both when an animation exists and when an off-screen route was set.
            PushState(HHAIControllerStateMachine.EHHAIControllerState.PlayerExitScene);
        }
        #endregion

        #region 스킬 인벤토리 관련
        /// <summary>
        /// Recomputes the cached skill flags that Possess sets. Call this after the pawn's skill
        /// set changes.
        /// </summary>
        public void UpdateSkillInventory()
        {
            bHasAttackSkills = HasAttackSkills();
            bHasBuffSkills = HasBuffSkills();
            bHasDebuffSkills = HasDebuffSkills();
            bHasHealSkill = HasHealSkill();
            bHasSummonSkill = HasSummonSkill();
        }
        #endregion

        #region Special Move
        public bool IsDoingASpecialMove()
        {
            return myGamePawn != null && myGamePawn.IsDoingASpecialMove();
        }

        public bool IsDoingSpecialMove(HHGamePawn.ESpecialMove AMove)
        {
            return myGamePawn != null && myGamePawn.IsDoingSpecialMove(AMove);
        }

        public bool CanDoSpecialMove(HHGamePawn.ESpecialMove AMove, bool bForceCheck)
        {
            // SM_None is always allowed, even without a pawn. Any other move needs the pawn's
            // approval.
            return (AMove == HHGamePawn.ESpecialMove.SM_None ||
                    (myGamePawn != null && myGamePawn.CanDoSpecialMove(AMove, bForceCheck)));
        }

        /// <summary>
        /// Requires a possessed pawn, because it reads the pawn's current move without a null
        /// check.
        /// </summary>
        public void DoSpecialMove(HHGamePawn.ESpecialMove NewMove, bool bForceMove = false,
                HHGamePawn InInteractionPawn = null, int InSpecialMoveFlags = 0 /*SpecialMoveFlag_All*/)
        {
            // Re-issuing the move already running with the same interaction pawn counts as an
            // override and skips the CanDoSpecialMove check.
            bool bIsOverriding = myGamePawn.SpecialMove == NewMove && myGamePawn.InteractionPawn == InInteractionPawn;
            if (bForceMove || bIsOverriding || CanDoSpecialMove(NewMove, false))
            {
                // The pawn builds the move descriptor from the parameters, then runs it with the
                // same force flag.
                var SMInfo = myGamePawn.FillSMStructFromParams(NewMove, InInteractionPawn, InSpecialMoveFlags);
                myGamePawn.DoSpecialMoveFromStruct(SMInfo, bForceMove);
            }
        }

        public void EndSpecialMove()
        {
            if (IsDoingASpecialMove())
            {
                // Only a locally controlled pawn ends its own move here. Remote pawns are left to
                // end theirs elsewhere.
                if ((myGamePawn != null) && myGamePawn.IsLocallyControlled())
                {
                    myGamePawn.LocalEndSpecialMove();
                }
            }
        }

        /// <summary>
        /// Empty hook, so callers can report a move start without effect.
        /// </summary>
        public void SpecialMoveStarted(HHGamePawn.ESpecialMove NewMove) {}
        #endregion

        #region 입장 연출
        /// <summary>
        /// False without a pawn, which sends PlayPlayerEnteranceScene down the off-screen walk-in
        /// path.
        /// </summary>
        public bool HasEnteranceAnimation()
        {
            return myGamePawn != null && myGamePawn.HasEnteranceAnimation;
        }

        /// <summary>
        /// Entrance and exit checks go through the pawn's special-move gate for SM_Enterance and
        /// SM_Exit.
        /// </summary>
        public bool CanDoPlayEnteranceSM()
        {
            return myGamePawn != null && myGamePawn.CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance);
        }

        public void PlayEnteranceSM()
        {
            if (myGamePawn != null)
            {
                myGamePawn.PlayEnteranceAnimation();
            }
        }
        #endregion

        #region 퇴장 연출
        /// <summary>
        /// False without a pawn, which makes PlayPlayerExitScene compute an off-screen route.
        /// </summary>
        public bool HasExitAnimation()
        {
            return myGamePawn != null && myGamePawn.HasExitAnimation;
        }

        public bool CanDoPlayExitSM()
        {
            return myGamePawn != null && myGamePawn.CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_Exit);
        }

        public void PlayExitSM()
        {
            if (myGamePawn != null)
            {
                myGamePawn.PlayExitAnimation();
            }
        }
        #endregion

        #region 고고학 탈출구

        /// <summary>
        /// Burrow and unburrow animations are forwarded to the pawn and silently skipped when there
        /// is none.
        /// </summary>
        public void PlayBurrowAnimation()
        {
            if (myGamePawn != null)
            {
                myGamePawn.PlayBurrowAnimation();
            }
        }

        public void PlayUnburrowAnimation()
        {
            if (myGamePawn != null)
            {
                myGamePawn.PlayUnburrowAnimation();
            }
        }
        #endregion

        #region Stun
        /// <summary>
        /// Stun queries and actions forward to the pawn; the queries return false and the actions
        /// do nothing without one.
        /// </summary>
        public bool CanStunned()
        {
            return myGamePawn != null && myGamePawn.CanStunned();
        }

        public bool IsStunned()
        {
            return myGamePawn && myGamePawn.IsStunned();
        }

        public void Stun()
        {
            if (myGamePawn != null)
            {
                myGamePawn.Stun();
            }
        }

        public void RecoveryFromStun()
        {
            if (myGamePawn != null)
            {
                myGamePawn.RecoveryFromStun();
            }
        }
        #endregion

        #region Knockback
        /// <summary>
        /// Virtual so that subclasses can refuse knockback. The base version asks the pawn.
        /// </summary>
        public virtual bool CanKnockback()
        {
            return myGamePawn != null && myGamePawn.CanKnockback();
        }

        public bool IsKnockback()
        {
            return myGamePawn != null && myGamePawn.IsKnockback();
        }

        /// <summary>
        /// The damage type and momentum pass through to the pawn unchanged.
        /// </summary>
        public void Knockback(string DamageType, Vector3 Momentum)
        {
            if (myGamePawn != null)
            {
                myGamePawn.Knockback(DamageType, Momentum);
            }
        }
        #endregion

        #region Knockdown
        public bool CanKnockdown()
        {
            return myGamePawn != null && myGamePawn.CanKnockdown();
        }

        public bool IsKnockdown()
        {
            return myGamePawn != null && myGamePawn.IsKnockdown();
        }

        /// <summary>
        /// Forwarded to the pawn only when one is possessed.
        /// </summary>
        public void Knockdown(string DamageType, Vector3 Momentum)
        {
            if (myGamePawn != null)
            {
                myGamePawn.Knockdown(DamageType, Momentum);
            }
        }
        #endregion

        #region 맵 이동 좌표 제한
        /// <summary>
        /// True when clamping would move the point, meaning it lies off the walkable nav area and
        /// outside any scripted-move or outside-world exemption.
        /// </summary>
        public bool IsLimitPlayerLocation(Vector3 PlayerLocation)
        {
            return !PlayerLocation.IsEquals(LimitPlayerLocation(PlayerLocation));
        }

        public bool IsLimitPlayerLocation(Vector3 PlayerLocation, NxActor ortherActor)
        {
            return !PlayerLocation.IsEquals(LimitPlayerLocation(PlayerLocation));
        }

        /// <summary>
        /// Scripted moves and pawns parked outside the world skip clamping and only get y copied
        /// from z. Every other point is snapped onto the nav mesh by Restrict.
        /// </summary>
        public Vector3 LimitPlayerLocation(Vector3 PlayerLocation)
        {
            if (IsInScriptedMove() || AtOutsideOfWorld())
            {
                PlayerLocation.y = PlayerLocation.z;

                return PlayerLocation;
            }

            return Restrict(PlayerLocation);
        }

        public Vector3 LimitPlayerLocation(Vector3 PlayerLocation, Vector3 BoxExtent)
        {
            if (IsInScriptedMove() || AtOutsideOfWorld())
            {
                PlayerLocation.y = PlayerLocation.z;

                return PlayerLocation;
            }

            return Restrict(PlayerLocation);
        }
        #endregion

        #region Notify
        /// <summary>
        /// Empty hook for subclasses that react to a boss appearing.
        /// </summary>
        public virtual void NotifyBossPawnSpawned(NxController BossController) { }

        // The specified controller is no longer valid (has been killed or has left the game)
        public virtual void NotifyControllerDisappeared(NxController C, NxGamePawn DisappearPawn)
        {
            // Purges the vanished pawn from the squad's enemy list, the current enemy and the
            // last-seen slot, so nothing keeps targeting it.
            if (Squad != null)
            {
                Squad.RemoveEnemy(DisappearPawn);
            }

            if (Enemy == DisappearPawn)
            {
                Enemy = null;
            }

            if (SeenPlayer == DisappearPawn)
            {
                SeenPlayer = null;
            }
        }

        //! Killed 통보
        public override void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageTyp)
        {
            // The killed pawn leaves the squad's enemy list first, for every kill report.
            if (Squad != null)
            {
                Squad.RemoveEnemy(KilledPawn);
            }

            // 소환수 종료
            if (MasterController != null && MasterController.bIsPlayer && Killed == MasterController && Pawn != null)
            {
                Pawn.LifeSpan = 0.001f;
            }

            // Losing the enemy to death also stops the hunt, so LoseEnemy or SelectEnemy must run
            // before hunting resumes.
            if (Enemy == KilledPawn)
            {
                SetEnemy(null);
                bHuntPlayer = false;
            }

            if (SeenPlayer == KilledPawn)
            {
                SeenPlayer = null;
            }
        }

        #region TakeHit
        //! HeardHurtSound
        public void NotifyHearHurtSounnd(NxGamePawn instigator, NxController InstigatedBy, Vector3 HitLocation)
        {
            // Reacts to a nearby hit only while alive and without a valid enemy. The hit must lie
            // within SightRadius horizontally and half of it vertically: with SightRadius 10 that
            // is |dx| ≤ 10 and |dy| ≤ 5.
            if (!IsDead())
            {
                //! 保证左右可视范围
                if (Mathf.Abs(HitLocation.x - Location.x).Precision() <= Pawn.SightRadius)
                {
                    //! 保证 上下可视范围
                    if (Mathf.Abs(HitLocation.y - Location.y).Precision() <= Pawn.SightRadius * 0.5f)
                    {
                        if (!HasValidEnemy())
                        {
                            #region 꼭 같이 짠놈들만 체크
                            // When instigator is a teammate, the target is InstigatedBy's pawn,
                            // but only if InstigatedBy's controller sits inside the same sight
                            // box. Otherwise instigator itself becomes the enemy.
                            if (IsSameTeam(instigator))
                            {
                                if (Mathf.Abs(InstigatedBy.Location.x - Location.x).Precision() <= Pawn.SightRadius)
                                {
                                    if (Mathf.Abs(InstigatedBy.Location.y - Location.y).Precision() <= Pawn.SightRadius * 0.5f)
                                    {
                                        SetEnemy(InstigatedBy.Pawn);
                                    }
                                }
                            }
                            else if (instigator != null)
                            {
                                SetEnemy(instigator);
                            }
                            #endregion
                        }
                    }
                }
            }

            return;
        }

        //! TakeHit
        public override void NotifyCriticalHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum)
        {
            // The hit is handled as a normal one first, so an attacker is adopted before the
            // reaction animation.
            NotifyTakeHit(InstigatedBy, HitLocation, Damage, damageType, Momentum);

            // A reaction plays only for positive damage whose damage type is not flagged
            // bKnockdown, and only if the full-body reaction move is currently allowed.
            if (Damage > 0 && !WorldInfo.GetDamageTypeValue<bool>(damageType, "bKnockdown"))
            {
                if (CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_FullBodyHitReaction, false))
                {
                    if (myGamePawn != null)
                    {
                        myGamePawn.PlayFullBodyHitReactionAnimation(damageType, Momentum);
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the attacker only when no enemy is set, so an existing target is never swapped
        /// just for being hit.
        /// </summary>
        public override void NotifyTakeHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum)
        {
            if (InstigatedBy != null && myGamePawn != null && Enemy == null)
            {
                SetEnemy(InstigatedBy.Pawn);
            }
        }

        /// <summary>
        /// Evaded hits also reveal the attacker, under the same no-current-enemy rule.
        /// </summary>
        public override void NotifyEvadeHit(NxController InstigatedBy, Vector3 HitLocation, string damageType)
        {
            if (InstigatedBy != null && myGamePawn != null && Enemy == null)
            {
                SetEnemy(InstigatedBy.Pawn);
            }
        }
        #endregion
        #endregion

        #region Queries
        /// <summary>
        /// Uses the full check, including camera and distance. A failed check goes to
        /// EnemyNotVisible, which drops the enemy only while bIgnoreEnemyChange is set.
        /// </summary>
        public override void CheckEnemyVisible()
        {
            // Try to find a new one if Enemy is not visible
            if (Enemy != null && !SeePawn(Enemy, false))
            {
                EnemyNotVisible();
            }
        }


        //! 시야 검사 하는 부분이다.
        public override bool CanSee(NxGamePawn Other)
        {
            // The last seen player gets the lenient check without camera or distance limits, so a
            // spotted target stays seen once it drifts out of those limits.
            return SeePawn(Other, Other == SeenPlayer);
        }

        /// <summary>
        /// Runs the checks in order: existence, outside-world state of either side, then (unless
        /// skipped) camera and distance, then the facing cone when direction is locked.
        /// </summary>
        public override bool SeePawn(NxGamePawn Other, bool bMaySkipChecks)
        {
            if (Pawn == null || Other == null)
            {
                return false;
            }

            if (AtOutsideOfWorld() || Other.Controller == null || Other.Controller.AtOutsideOfWorld())
            {
                return false;
            }

            if (!bMaySkipChecks)
            {
                if (CheckOutOfCamera(Other))
                {
                    return false;
                }

                // Players have unlimited sight distance, as do controllers with
                // bIgnoreMaxSeeDistance. Others compare the squared 2D distance with SightRadius
                // squared: a radius of 8 allows a squared distance of up to 64.
                if (!bIsPlayer && !bIgnoreMaxSeeDistance &&
                    (Location - Other.Location).SizeSquared2D() > Pawn.SightRadius.Squared())
                {
                    return false;
                }
            }

            // With locked direction, the cosine between the pawn's facing and the normalized
            // direction to the target must reach PeripheralVision. A value of 0 allows the front
            // half-plane, and 0.5 allows about ±60°. The Vector3 arguments convert to Vector2, so
            // only x and y count.
            if (bLockDirection)
            {
                Vector3 dirToEnemy = (Other.Location - Pawn.Location).normalized;
                Vector3 pawnDirection = myGamePawn.GetPawnDirection();
                float dir = Vector2.Dot(dirToEnemy, pawnDirection);

                if (dir < Pawn.PeripheralVision)
                {
                    return false;
                }
            }

            return true;
        }

        //! 시야 검사의 조건이 되는 부분이다.
        public override bool ShouldCheckVisibilityOf(NxController C)
        {
            // Visibility is only checked on ticks where the sight timer has expired. Friendly
            // controllers are included only when bSeeFriendly is set.
            if (SightCounter <= 0.0f)
            {
                return bSeeFriendly || (WorldInfo.GameInfo != null && !WorldInfo.GameInfo.OnSameTeam(this, C));
            }

            return false;
        }
        #endregion

        #region See Action (스쿼드용 적 감지 프로세스)
        //! 人物 개체에 대한 탐지 기능을 제공합니다.
        public override void SeePlayer(NxGamePawn Seen)
        {
            // Any seen player joins the squad's enemy list and becomes SeenPlayer. It is taken as
            // the target only if there is no valid enemy yet.
            if (Squad != null)
            {
                Squad.AddEnemy(Seen);
            }

            SeenPlayer = Seen;

            //! 아직 ( 적 / 몬스터) 정보를 셋팅 하지 않은 경우
            if (!HasValidEnemy())
            {
                SetEnemy(Seen);
            }
        }

        public override void SeeMonster(NxGamePawn Seen)
        {
            // Unlike SeePlayer, this ignores teammates before registering the sighting.
            if (Seen.IsSameTeam(this))
            {
                return;
            }

            if (Squad != null)
            {
                Squad.AddEnemy(Seen);
            }

            SeenPlayer = Seen;

            //! 아직 ( 적 / 몬스터) 정보를 셋팅 하지 않은 경우
            if (!HasValidEnemy())
            {
                SetEnemy(Seen);
            }
        }
        #endregion

        #region 평상시 공격 제어
        /// <summary>
        /// Refills the sight timer and sets the attack countdown to the interval plus ±0.25 jitter,
        /// so 0.65 gives 0.4 to 0.9 s.
        /// </summary>
        public virtual void ResetAttackCounter()
        {
            SightCounter = SightCounterInterval;

            AttackCounter = AttackCounterInterval + NxWorldInfo.Random.Range(-0.25f, 0.25f);
        }

        /// <summary>
        /// Same refill, then scales the countdown: a multiplier of 2 turns 0.4 to 0.9 into 0.8 to
        /// 1.8 s.
        /// </summary>
        public void ResetAttackCounter(float multiplier)
        {
            SightCounter = SightCounterInterval;

            ResetAttackCounter();

            AttackCounter *= multiplier;
        }

        //! 攻击标记
        public bool UpdateAttackCounter()
        {
            // Returns false without counting down while there is no pawn or running match, the
            // game is paused, a command chain is active, a special move runs, or the pawn refuses
            // commands. The counter freezes during these.
            if (myGamePawn == null ||
                WorldInfo.GameInfo == null ||
                !WorldInfo.GameInfo.MatchIsInProgress() ||
                WorldInfo.GameInfo.gamePaused ||
                CommandList != null ||     //! 이동의 경우 이동 명령후 보에 공격을 하는 경우, 원치 않는 중지 현상을 가질 수 있음
                IsDoingASpecialMove() ||
                !myGamePawn.bCommandExecutable)    // 공격 딜레이 중복 사용 방지
            {
                return false;
            }

            // Counts down by the same 1/30 s step the command coroutine waits, scaled by time
            // scale, pawn dilation and fire rate. At fire rate 2 each call removes about 0.0667,
            // so a counter at 0.65 fires on the tenth call.
            AttackCounter -= 0.033333335f * Time.timeScale
                                * myGamePawn.CustomTimeDilation * myGamePawn.FireRateMultiplier;

            if (AttackCounter <= 0.0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only reads the counter and never decrements it. Requires a possessed pawn.
        /// </summary>
        public bool ReadyToAttack()
        {
            return AttackCounter <= 0.0f && myGamePawn.bCommandExecutable;
        }

        #endregion

        #region 发动 装配 功能
        /// <summary>
        /// Tries a skill first, which needs skill use allowed, the camera check passing and a
        /// successful SpellSkill roll. If that does not fire, it falls back to a basic attack on
        /// the current enemy, provided basic attacks are enabled.
        /// </summary>
        public virtual void ChooseAttackMode()
        {
            if (ToggleAISkillAttack &&  
                !CheckOutOfCamera() &&
                 SpellSkill())
            {
                return;
            }

            if (ToggleAIAttack)
            {
                HHAICmd_Attack_Base.Attack(this, Enemy);
            }
        }

        /// <summary>
        /// Issues a kamikaze attack command on the current enemy when basic attacks are allowed.
        /// </summary>
        public void Kamikaze()
        {
            if (ToggleAIAttack)
            {
                HHAICmd_Kamikaze.Attack(this, Enemy);
            }
        }
        #endregion

        #region 典藏命令
        public bool TryToFarAwayFromEnemy(bool bAllowedToFire)
        {
            if (Enemy == null)
            {
                return false;
            }
            // The weapon range serves as the preferred distance from the enemy.
            return TryToFarAwayFromEnemy(bAllowedToFire, GetWeaponRange());
        }

        public bool TryToFarAwayFromEnemy(bool bAllowedToFire, float BestSpotDistance)
        {
            // MoveTarget is set to the enemy even when no spot is found.
            MoveTarget = Enemy;
            if (HasRangedAttack())
            {
                // Ranged pawns accept a vertical band of the weapon range minus 2.75, and keep at
                // least 2.75 plus the contact distance away. With range 10 the band is 7.25. Melee
                // pawns use the fixed vertical melee range and the contact distance.
                destinationPos = FindBestSpotForAttack(Enemy, BestSpotDistance, GetWeaponRange() - 2.75f, 2.75f + defaultSpotDistance(Enemy));
            }
            else
            {
                destinationPos = FindBestSpotForAttack(Enemy, BestSpotDistance, HHTeamGame.WithinVerticalMeleeAttackRange, defaultSpotDistance(Enemy));
            }

            // outOfTheWay is the "no spot" result used by every search here.
            if (destinationPos != NxHelper.outOfTheWay)
            {
                // The found spot's y is aligned with its z before it becomes the move destination.
                destinationPos.y = destinationPos.z;
                return HHAICmd_MoveToFarAway.MoveToFarAway(this, destinationPos, MoveTarget, !bAllowedToFire, bAllowedToFire);
            }


            return false;
        }

        //! 퇴각 상황시 스스로 적 위치를 지정해서 거기까지 움직일 수 있도록
        public Vector3 FindSpotFarAwayFromEnemy(NxActor currentEnemy)
        {
            // A missing or deleted enemy yields the no-spot result directly.
            if (currentEnemy == null ||
                 currentEnemy.bDeleteMe)
            {
                return NxHelper.outOfTheWay;
            }

            if (HasRangedAttack())
            {
                // Ranged pawns aim for the weapon range minus 2.75 and allow the full range
                // vertically. The as-cast yields null for non-pawn actors, and the search then
                // returns no spot.
                destinationPos = FindBestSpotForAttack(currentEnemy as NxGamePawn, 
                                                                                          GetWeaponRange() - 2.75f,
                                                                                          GetWeaponRange(),
                                                                                          2.75f + defaultSpotDistance(currentEnemy));
            }
            else
            {
                destinationPos = FindBestSpotForAttack(currentEnemy as NxGamePawn, 
                                                                                          GetWeaponRange(),
                                                                                          HHTeamGame.WithinVerticalMeleeAttackRange,
                                                                                          defaultSpotDistance(currentEnemy));
            }

            return destinationPos;
        }

        /// <summary>
        /// Contact distance is the sum of both collision radii times 0.9. Radii 0.5 and 0.5 give
        /// 0.9, and a null actor counts as radius 0.
        /// </summary>
        public float defaultSpotDistance(NxActor spotActor)
        {
            return ((spotActor != null ? spotActor.GetCollisionRadius() : 0f) + GetCollisionRadius()) * 0.9f;
        }

        /// <summary>
        /// FindBestSpotForAttack with this pawn's collision radius as minSpotDistance.
        /// </summary>
        public Vector3 FindBestSpotForAttack(NxGamePawn spotActor, float BestSpotDistance, float withinVerticalAttackRange)
        {
            // Uses this pawn's own collision radius as the minimum spot distance.
            return FindBestSpotForAttack(spotActor, BestSpotDistance, withinVerticalAttackRange, GetCollisionRadius());
        }

        /// <summary>
        /// Looks for a reachable spot beside spotActor in a fixed order. First the padded distance,
        /// then the exact best distance, then the minimum distance on this pawn's side. Ranged
        /// pawns also try other rows and the option of staying at their current x. Finally the same
        /// distances are tried on the far side. The first reachable point wins.
        /// </summary>
        public Vector3 FindBestSpotForAttack(NxGamePawn spotActor, float BestSpotDistance, float withinVerticalAttackRange, float minSpotDistance)
        {
            //! 예외 처리
            if (spotActor == null)
            {
                return NxHelper.outOfTheWay;
            }

            //! 몬스터 비교 거리 값을 높여서 장소 값을 확보 하기 위한 처리 값(너무 가깝게 파고 들면 Collision 오류 발생 우려)
            float outerRangeDistance = BestSpotDistance + (minSpotDistance - GetCollisionRadius());
            Vector3 spotActorLocation = spotActor.Location;

            //! 기준 지점의 양쪽 값을(-일 경우 왼쪽, 1일 경우 오른쪽) 확인해 보자.
            float moveDirection = PawnLocation.x < spotActorLocation.x ? -1 : 1;

            //! 우선 BestSpotDistance 값부터 계산한다.
            findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, moveDirection * outerRangeDistance, HHTeamGame.overlapDepth, withinVerticalAttackRange);
            if (findSpotHelper != NxHelper.outOfTheWay)
            {
                return findSpotHelper;
            }

            // 원거리라면 위로 혹은 아래로 이동할 수 있는 여지가 있을 수 있습니다.
            if (HasRangedAttack() && 1 < withinVerticalAttackRange)
            {
                findSpotHelper = spotActorLocation;
                findSpotHelper.x += moveDirection * outerRangeDistance;
                findSpotHelper.y += 1;
                // z follows the shifted y, so the candidate's depth matches its new row.
                findSpotHelper.z = findSpotHelper.y;
                if (CanReachDestination(findSpotHelper))
                {
                    return findSpotHelper;
                }

                findSpotHelper = spotActorLocation;
                findSpotHelper.x += moveDirection * outerRangeDistance;
                findSpotHelper.y -= 1;
                findSpotHelper.z = findSpotHelper.y;
                if (CanReachDestination(findSpotHelper))
                {
                    return findSpotHelper;
                }

                if (1 + HHTeamGame.overlapDepth * 2f < withinVerticalAttackRange)
                {
                    findSpotHelper = spotActorLocation;
                    findSpotHelper.x += moveDirection * outerRangeDistance;
                    findSpotHelper.y += 1 + HHTeamGame.overlapDepth * 2f;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }

                    findSpotHelper = spotActorLocation;
                    findSpotHelper.x += moveDirection * outerRangeDistance;
                    findSpotHelper.y -= 1 - HHTeamGame.overlapDepth * 2f;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }
                }
            }

            //! 차선책: 일단 해당 스팟이 유효한지는 Best값과 동일하게 확인 해보자
            if (BestSpotDistance > minSpotDistance)
            {
                findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, moveDirection * BestSpotDistance, HHTeamGame.overlapDepth, withinVerticalAttackRange);
                if (findSpotHelper != NxHelper.outOfTheWay)
                {
                    return findSpotHelper;
                }

                // 원거리라면 위로 혹은 아래로 이동할 수 있는 여지가 있을 수 있습니다.
                if (HasRangedAttack() && 1 < withinVerticalAttackRange)
                {
                    findSpotHelper = spotActorLocation;
                    findSpotHelper.x += moveDirection * BestSpotDistance;
                    findSpotHelper.y += 1;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }

                    findSpotHelper = spotActorLocation;
                    findSpotHelper.x += moveDirection * BestSpotDistance;
                    findSpotHelper.y -= 1;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }

                    if (1 + HHTeamGame.overlapDepth * 2f < withinVerticalAttackRange)
                    {
                        findSpotHelper = spotActorLocation;
                        findSpotHelper.x += moveDirection * BestSpotDistance;
                        findSpotHelper.y += 1 + HHTeamGame.overlapDepth * 2f;
                        findSpotHelper.z = findSpotHelper.y;
                        if (CanReachDestination(findSpotHelper))
                        {
                            return findSpotHelper;
                        }

                        findSpotHelper = spotActorLocation;
                        findSpotHelper.x += moveDirection * BestSpotDistance;
                        findSpotHelper.y -= 1 - HHTeamGame.overlapDepth * 2f;
                        findSpotHelper.z = findSpotHelper.y;
                        if (CanReachDestination(findSpotHelper))
                        {
                            return findSpotHelper;
                        }
                    }
                }
            }

            // Closest acceptable distance on this pawn's side.
            findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, moveDirection * minSpotDistance, HHTeamGame.overlapDepth, withinVerticalAttackRange);
            if (findSpotHelper != NxHelper.outOfTheWay)
            {
                return findSpotHelper;
            }

            // 원거리의 경우 몬스터와 플레이어가 X축으로 어느정도 떨어져 있다면 Y축 차이로 좌표를 결정할 수 있도록 해주자.
            if (HasRangedAttack())
            {
                if (Mathf.Abs(spotActorLocation.x - Pawn.Location.x).Precision() >= (spotActor.actorBounds.extents.x + actorBounds.extents.x) * 0.9f
                    && 1 < withinVerticalAttackRange)
                {
                    findSpotHelper = Pawn.Location;
                    findSpotHelper.y += 1;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }

                    findSpotHelper = Pawn.Location;
                    findSpotHelper.y -= 1;
                    findSpotHelper.z = findSpotHelper.y;
                    if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }

                    if (1 + HHTeamGame.overlapDepth * 2f < withinVerticalAttackRange)
                    {
                        findSpotHelper = Pawn.Location;
                        findSpotHelper.y += 1 + HHTeamGame.overlapDepth * 2f;
                        findSpotHelper.z = findSpotHelper.y;
                        if (CanReachDestination(findSpotHelper))
                        {
                            return findSpotHelper;
                        }

                        findSpotHelper = Pawn.Location;
                        findSpotHelper.y -= 1 - HHTeamGame.overlapDepth * 2f;
                        findSpotHelper.z = findSpotHelper.y;
                        if (CanReachDestination(findSpotHelper))
                        {
                            return findSpotHelper;
                        }
                    }
                }
            }

            //! 원거리(反方向) Spot을 찾아 봅니다.
            findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, -outerRangeDistance * moveDirection, HHTeamGame.overlapDepth, withinVerticalAttackRange);
            if (findSpotHelper != NxHelper.outOfTheWay)
            {
                return findSpotHelper;
            }

            if (BestSpotDistance > minSpotDistance)
            {
                findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, -BestSpotDistance * moveDirection, HHTeamGame.overlapDepth, withinVerticalAttackRange);
                if (findSpotHelper != NxHelper.outOfTheWay)
                {
                    return findSpotHelper;
                }
            }

            findSpotHelper = FindBestSpotForAttackInternal(spotActorLocation, -minSpotDistance * moveDirection, HHTeamGame.overlapDepth, withinVerticalAttackRange);
            if (findSpotHelper != NxHelper.outOfTheWay)
            {
                return findSpotHelper;
            }

            return NxHelper.outOfTheWay;
        }
        #region not none static code"
        /// <summary>
        /// When the pawn already stands within vertical range of the target, it first tries its own
        /// row at the offset x, so it does not change height. Otherwise it starts from the target's
        /// row, which must be valid nav space before the vertical scan.
        /// </summary>
        private Vector3 FindBestSpotForAttackInternal(Vector3 spotActorLocation, float BestSpotDistance, float collisionHeight, float withinVerticalAttackRange)
        {
            if (Mathf.Abs(Pawn.Location.y - spotActorLocation.y).Precision() <= withinVerticalAttackRange)
            {
                findSpotHelper = Pawn.Location;
                findSpotHelper.x = spotActorLocation.x + BestSpotDistance;

                if (CanReachDestination(findSpotHelper))
                    {
                        return findSpotHelper;
                    }
            }

            findSpotHelper = spotActorLocation;
            findSpotHelper.x += BestSpotDistance;


            if (!PointIsValid(findSpotHelper))
            {
                return NxHelper.outOfTheWay;
            }

            if (FindBestSpotForAttackHelper(collisionHeight, withinVerticalAttackRange))
            {
                return findSpotHelper;
            }

            return NxHelper.outOfTheWay;
        }

        /// <summary>
        /// Scans findSpotHelper vertically around its current z, alternating up and down in steps
        /// of collisionHeight for up to 10 steps. It stops as soon as the next step would exceed
        /// verticalLimit. With a step of 0.5 and a limit of 1.2 it tries offsets 0, +0.5, -0.5, +1
        /// and -1, then gives up. On success findSpotHelper holds the point.
        /// </summary>
        protected bool FindBestSpotForAttackHelper(float collisionHeight, float verticalLimit)
        {
            float oriHeight = findSpotHelper.z;

            // y mirrors z so that the reachability test sees the depth coordinate.
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight)
            {
                // On each failure exit, y is reset to the original height.
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z += collisionHeight;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 2)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 2;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 2;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 3)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 3;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 3;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 4)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 4;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 4;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 5)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 5;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 5;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 6)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 6;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 6;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 7)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 7;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 7;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 8)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 8;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 8;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 9)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 9;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 9;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            if (verticalLimit < collisionHeight * 10)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 10;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.z = oriHeight - collisionHeight * 10;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(findSpotHelper))
                {
                    return true;
                }

            findSpotHelper.y = oriHeight;
            return false;
        }

        /// <summary>
        /// Finds a free point for follower B near Leader. It tries MaxDistance to the left, then to
        /// the right, then Leader's own x, each scanned vertically with MaxDistance as the limit.
        /// It refuses when the two controllers are the same, either has no pawn, or B cannot move.
        /// </summary>
        public static Vector3 FindEmptySpotNearby(HHAIController Leader, HHAIController B, float MaxDistance)
        {
            // Null Check
            if ((Leader == B) || Leader == null || Leader.Pawn == null || B == null || B.Pawn == null || B.bCanMovable == false)
            {
                return NxHelper.outOfTheWay;
            }

            float collisionHeight = HHTeamGame.overlapDepth;
            Vector3 desiredLocation = Leader.Location;
            float distance = MaxDistance;

            // Check Left
            desiredLocation.x -= distance;

            if (FindBestSpotForAttackHelper(B, ref desiredLocation, collisionHeight, distance))
            {
                return desiredLocation;
            }

            // Check Right
            desiredLocation = Leader.Location;
            desiredLocation.x += distance;

            if (FindBestSpotForAttackHelper(B, ref desiredLocation, collisionHeight, distance))
            {
                return desiredLocation;
            }

            // Find Vertical
            desiredLocation = Leader.Location;
            if (FindBestSpotForAttackHelper(B, ref desiredLocation, collisionHeight, distance))
            {
                return desiredLocation;
            }

            return NxHelper.outOfTheWay;
        }

        /// <summary>
        /// Static twin of the vertical scan for another controller's pawn. It stops after 4 steps
        /// each way and writes into the ref argument. A null pawn fails every reachability test.
        /// </summary>
        static private bool FindBestSpotForAttackHelper(HHAIController B, ref Vector3 findSpotHelper, float collisionHeight, float verticalLimit)
        {
            HHGamePawn p = B.Pawn as HHGamePawn;

            float oriHeight = findSpotHelper.z;

            // Base
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            if (verticalLimit < collisionHeight)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z += collisionHeight;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            findSpotHelper.z = oriHeight - collisionHeight;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            if (verticalLimit < collisionHeight * 2)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 2;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            findSpotHelper.z = oriHeight - collisionHeight * 2;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            if (verticalLimit < collisionHeight * 3)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 3;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            findSpotHelper.z = oriHeight - collisionHeight * 3;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            if (verticalLimit < collisionHeight * 4)
            {
                findSpotHelper.y = oriHeight;
                return false;
            }

            findSpotHelper.z = oriHeight + collisionHeight * 4;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            findSpotHelper.z = oriHeight - collisionHeight * 4;
            findSpotHelper.y = findSpotHelper.z;
            if (CanReachDestination(p, findSpotHelper))
            {
                return true;
            }

            findSpotHelper.y = oriHeight;
            return false;
        }
        #endregion

        /// <summary>
        /// Finds a free spot around this pawn's own position. It tries one collision radius left
        /// and right, then two radii left and right, then its own x, each scanned with steps of
        /// half the collision height. With radius 0.5 the x order is -0.5, +0.5, -1, +1 and then 0.
        /// </summary>
        public Vector3 FindEmptySpot()
        {
            float collisionHeight = GetCollisionHeight() * 0.5f;
            findSpotHelper = PawnLocation;
            float distance = GetCollisionRadius();

            // Check Left
            findSpotHelper.x -= distance;

            if (FindBestSpotForAttackHelper(collisionHeight, distance))
            {
                return findSpotHelper;
            }

            // Check Right
            findSpotHelper = PawnLocation;
            findSpotHelper.x += distance;

            if (FindBestSpotForAttackHelper(collisionHeight, distance))
            {
                return findSpotHelper;
            }

            distance *= 2;

            // Check Left
            findSpotHelper = PawnLocation;
            findSpotHelper.x -= distance;

            if (FindBestSpotForAttackHelper(collisionHeight, distance))
            {
                return findSpotHelper;
            }

            // Check Right
            findSpotHelper = PawnLocation;
            findSpotHelper.x += distance;

            if (FindBestSpotForAttackHelper(collisionHeight, distance))
            {
                return findSpotHelper;
            }

            // Find Vertical
            findSpotHelper = PawnLocation;
            if (FindBestSpotForAttackHelper(collisionHeight, distance))
            {
                return findSpotHelper;
            }

            return NxHelper.outOfTheWay;
        }

        #endregion

        #region 공격대상 관련된 행동 제어

        //! 이 컨트롤러가 가자고 있는 적을 변경시키는 커멘드가 들어오면 상태를 갱신해 준다.
        public virtual void LoseEnemy()
        {
            // Clears the hunt flag, picks a new enemy if none is set, and resumes hunting only if
            // a target was found.
            bHuntPlayer = false;
            if (Enemy == null)
            {
                SelectEnemy();
            }

            if (Enemy != null)
            {
                bHuntPlayer = true;
            }
        }

        //! 다른 행동을 하다가 다시 타겟을 사냥하기 시작할때 쓰는 함수
        protected virtual void HuntPlayer()
        {
            // Hunting resumes only with both a pawn and an enemy.
            if (Enemy == null || Pawn == null)
            {
                return;
            }

            bHuntPlayer = true;
        }

        public override void SetEnemy(NxGamePawn newEnemy)
        {
            // The new enemy is added to the squad's list even if it is already the current enemy.
            if (Squad != null && newEnemy != null)
            {
                Squad.AddEnemy(newEnemy);
            }

            // The deselection indicator is cleared on the previous enemy before it is replaced.
            if (Enemy != null && Enemy != newEnemy)
            {
                (Enemy as HHAIPawn).SetDeselectionEnemyIndicator();
            }

            // EnemyChanged fires only on an actual change, so setting the same enemy again
            // notifies nothing.
            if (Enemy != newEnemy)
            {
                Enemy = newEnemy;
                EnemyChanged(true);
            }
        }

        //! FindEnemy
        // - 내가 볼 수있는 적이 있는지 여부를 판단하고 가장 가까운 플레이어를 검색한다.
        protected override NxActor FindEnemy()
        {
            // A controller without a pawn, or one marked for deletion, clears its enemy and finds
            // none.
            if (Pawn == null ||
                bDeleteMe)
            {
                Enemy = null;
                return null;
            }

            NxGamePawn oldEnemy = Enemy;

            // While enemy changes are blocked, the current enemy is kept.
            if (Enemy != null && bIgnoreEnemyChange)
            {
                return Enemy;
            }

            // 우선대상 검색을 초기화 시킵니다.
            SetEnemy(null);

            NxGamePawn BestEnemy = null;
            // Cap on squared 2D distance: 1,000,000 limits candidates to within 1000 units.
            float BestDistSq = 1000000.0f;

            //! 알아 볼 수 있는 적을 찾습니다.
            for (NxGamePawn nextPawn = NxGamePawn.AllPawns; nextPawn != null; nextPawn = nextPawn.NextPawn)
            {
                // Skips this pawn, the old enemy, teammates, pawns without nav line of sight, dead
                // pawns, and pawns that fail the lenient sight check. Excluding the old enemy
                // favours a new target.
                if (Pawn == nextPawn ||
                    oldEnemy == nextPawn ||
                    WorldInfo.GameInfo.OnSameTeam(Pawn, nextPawn) ||
                    !CheckLOS(nextPawn.Location, Location) ||
                    nextPawn.Health <= 0 ||
                    !SeePawn(nextPawn, true))
                {
                    continue;
                }

                float DistSq = (Pawn.Location - nextPawn.Location).SizeSquared2D();

                // 가장 가까운 적을 선정합니다.
                if (BestDistSq > DistSq)
                {
                    BestDistSq = DistSq;
                    BestEnemy = nextPawn;
                }
            }

            // If no other candidate qualifies, the old enemy is returned. It is returned, not
            // assigned, so callers must set Enemy themselves.
            if (BestEnemy == null)
            {
                BestEnemy = oldEnemy;
            }

            return BestEnemy;
        }

        /// <summary>
        /// Drops the enemy only while bIgnoreEnemyChange is set. Otherwise a target that is out of
        /// sight is kept.
        /// </summary>
        public override void EnemyNotVisible()
        {
            if (bIgnoreEnemyChange)
            {
                SetEnemy(null);
            }
        }
        #endregion

        #region moveTo
        /// <summary>
        /// Arrival is counted when the segment from the pawn to the controller's last synced
        /// Location passes within stoppingDistance of the next waypoint, or when the pawn is
        /// already within it. This catches a fast pawn that overshoots the waypoint between ticks.
        /// The reached waypoint is popped.
        /// </summary>
        public bool ReachedDestination()
        {
            if (HHHelper.IntersectLineCircle2D(PawnLocation, Location, NextDestinationLocation, HHTeamGame.stoppingDistance)
                || (PawnLocation - NextDestinationLocation).SizeSquared2D() <= HHTeamGame.sqrStoppingDistance)
            {
                if (activePath.Count > 0)
                {
                    activePath.RemoveAt(0);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test for a proposed step from previous to desired. On success the pawn is snapped
        /// exactly onto the waypoint, and the waypoint is not popped.
        /// </summary>
        public bool ReachedDestination(Vector3 previous, Vector3 desired)
        {
            if (HHHelper.IntersectLineCircle2D(desired, previous, NextDestinationLocation, HHTeamGame.stoppingDistance)
                || (desired - NextDestinationLocation).SizeSquared2D() <= HHTeamGame.sqrStoppingDistance)
            {
                if (Pawn != null)
                {
                    Pawn.SetLocation(NextDestinationLocation);
                }

                return true;
            }

            return false;
        }

        public override void SetMoveTo(Vector3 to)
        {
            // The goal is recorded in the shared registry, so other pawns avoid it in
            // AlreadyReservedGoal.
            SetGoalLocation(myGamePawn, to);

            if (myGamePawn != null)
            {
                // The move timeout is twice the expected travel time. A distance of 6 at speed 3
                // with a unit factor of 1 gives 4 s.
                MoveTimer = ((PawnLocation - to).Size2D() / (myGamePawn.GetPawnSpeed() * HHGame.MakePixelPerfectUnit)) * 2;

                myGamePawn.SetMoveTo(PawnLocation, to);
            }
        }

        public override void SetMoveTo(Vector3 from, Vector3 to)
        {
            SetMoveTo(to);
        }
        #endregion

        #region skill & SpellSkill

        #region 第一条命令缓存

        /// <summary>
        /// The manual skill lives in slot 1 of the pawn's skill list.
        /// </summary>
        public HHSkillInventory GetManualSkill()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.GetSkill(1);
            }
            return null;
        }

        /// <summary>
        /// Casts as a non-player order.
        /// </summary>
        public void TrySpellSkill(HHSkillInventory skillInv)
        {
            if (myGamePawn != null)
            {
                myGamePawn.TrySpellSkill(skillInv, false);
            }
        }

        //! 플레이어가 명령을 내렸을 경우, 관련 스킬의 사용조건이 여부가 상황에 맞으면 갱신시켜 값을 저장합니다.
        public void TrySpellSkill(HHSkillInventory skillInv, bool InOrderByPlayer)
        {
            if (myGamePawn != null)
            {
                myGamePawn.TrySpellSkill(skillInv, InOrderByPlayer);
            }
        }

        #endregion

        #region buff
        public bool bHasBuffSkills { get; protected set; }

        public bool HasBuffSkills()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.HasBuffSkills();
            }
            return false;
        }

        /// <summary>
        /// No buff is offered without a pawn, when dead, or when parked outside the world.
        /// </summary>
        public HHSkillInventory CanBuffSkill()
        {
            if (Pawn == null || IsDead() || AtOutsideOfWorld())
            {
                return null;
            }

            if (myGamePawn != null)
            {
                return myGamePawn.CanBuffSkill();
            }
            return null;
        }
        #endregion

        #region heal
        public bool bHasHealSkill { get; protected set; }

        public bool HasHealSkill()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.HasHealSkill();
            }
            return false;
        }

        /// <summary>
        /// Heal lookup, blocked without a pawn, when dead, or when outside the world.
        /// </summary>
        public HHSkillInventory CanHealSkill()
        {
            if (Pawn == null || IsDead() || AtOutsideOfWorld())
            {
                return null;
            }

            if (myGamePawn != null)
            {
                return myGamePawn.CanHealSkill();
            }
            return null;
        }
        #endregion

        #region debuff
        public bool bHasDebuffSkills { get; protected set; }

        public bool HasDebuffSkills()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.HasDebuffSkills();
            }
            return false;
        }

        /// <summary>
        /// Debuff lookup under the same pawn, alive and in-world gate.
        /// </summary>
        public HHSkillInventory CanDebuffSkill()
        {
            if (Pawn == null || IsDead() || AtOutsideOfWorld())
            {
                return null;
            }

            if (myGamePawn != null)
            {
                return myGamePawn.CanDebuffSkill();
            }
            return null;
        }
        #endregion

        #region attack Skill
        public bool bHasAttackSkills { get; protected set; }

        public bool HasAttackSkills()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.HasAttackSkills();
            }
            return false;
        }

        //! 공격 준비
        public bool ReadyToFire()
        {
            // Needs a live, in-world pawn with a weapon, basic attacks enabled, an expired
            // countdown, and the weapon itself ready.
            if (Pawn == null ||
                Pawn.Weapon == null ||
                IsDead() ||
                AtOutsideOfWorld())
            {
                return false;
            }

            return ToggleAIAttack && AttackCounter <= 0.0f && Pawn.Weapon.ReadyToFire(true);
        }

        public override bool CanAttack(NxActor Other)
        {
            // Null pawns or targets fail early, before the base check runs.
            if (Pawn == null || Other == null)
            {
                return false;
            }

            return base.CanAttack(Other);
        }

        public bool CanAttackEnoughClose(NxActor Other, float SkillHorzRange)
        {
            // Uses the same value for horizontal and vertical reach.
            return CanAttackEnoughClose(Other, SkillHorzRange, SkillHorzRange);
        }

        public bool CanAttackEnoughClose(NxActor Other, float SkillHorzRange, float SkillVertRange)
        {
            if (Other != null && myGamePawn != null)
            {
                return myGamePawn.CanAttackEnoughClose(Other, SkillHorzRange, SkillVertRange);
            }
            return false;
        }

        public bool CanAttackEnoughClose(Vector3 OtherLocation,
                                                                   float OtherCollisionRadius, float SkillHorzRange, float SkillVertRange)
        {
            if (myGamePawn != null)
            {
                return myGamePawn.CanAttackEnoughClose(OtherLocation, OtherCollisionRadius, SkillHorzRange, SkillVertRange);
            }
            return false;
        }

        /// <summary>
        /// Attack-skill lookup under the same pawn, alive and in-world gate.
        /// </summary>
        public HHSkillInventory CanAttackSkill()
        {
            if (Pawn == null || IsDead() || AtOutsideOfWorld())
            {
                return null;
            }

            if (myGamePawn != null)
            {
                return myGamePawn.CanAttackSkill();
            }
            return null;
        }
        #endregion

        #region summon skill
        public bool bHasSummonSkill { get; protected set; }

        public bool HasSummonSkill()
        {
            if (myGamePawn != null)
            {
                return myGamePawn.HasSummonSkill();
            }
            return false;
        }

        public HHSkillInventory CanSummonSkill()
        {
            // Summoning is offered only when this controller has no summon list yet.
            if (SummonedSquad == null && myGamePawn != null)
            {
                return myGamePawn.CanSummonSkill();
            }
            return null;
        }
        #endregion

        #region execution
        /// <summary>
        /// Rolls whether to try a skill at all. The chance is level × 0.001 + grade × 0.005, plus
        /// 0.01 per difficulty step above 1 for non-players. The dice bonus starts at 0.2, adds 0.2
        /// for players and 0.4 for bosses, then adjusts by grade case. A level-10 Common non-player
        /// at difficulty 2 gets 0.01 + 0.01 + 0.6 = 0.62 plus 0.005 per grade point. Without a PRI
        /// the roll always fails.
        /// </summary>
        protected bool RollSpellSkellDice()
        {
            if (myPRI != null)
            {
                //! 기준치
                float Chance = myPRI.PlayerLevel * 0.001f +
                                  myPRI.Grade * 0.005f +
                                  (bIsPlayer ? 0.0f : (GameInfo.GameDifficulty - 1.0f) * 0.01f);

                float Dice = (0.2f + (bIsPlayer ? 0.2f : 0.0f) + (myPRI.IsBoss ? 0.4f : 0.0f));
                switch ((CharacterGrade)myPRI.Grade)
                {
                    case CharacterGrade.Common:
                        {
                            Dice += 0.4f;
                            break;
                        }
                    case CharacterGrade.Rare:
                        {
                            Dice -= 0.05f;
                            break;
                        }
                    case CharacterGrade.Advance:
                        {
                            break;
                        }
                    case CharacterGrade.Special1:
                        {
                            Dice += 0.01f;
                            break;
                        }
                    case CharacterGrade.Special2:
                        {
                            Dice += 0.02f;
                            break;
                        }
                    case CharacterGrade.Special3:
                        {
                            Dice += 0.03f;
                            break;
                        }
                    case CharacterGrade.Special4:
                        {
                            Dice += 0.04f;
                            break;
                        }
                    default:
                        break;
                }

                //! 기준치 보다 낮으면 스킬 체크 및 시전
                if (NxWorldInfo.Random.value <= Chance + Dice)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Skips when there is no pawn, it is dead or deleted, or the dice fail. A controller
        /// without a squad tries a heal first, then whatever skill the pawn reports as effective.
        /// The effective skill does not update lastSpelledSkill.
        /// </summary>
        protected virtual bool SpellSkill()
        {
            if (myGamePawn == null ||
                IsDead() ||
                bDeleteMe ||
                !RollSpellSkellDice())
            {
                return false;
            }

            //! [개인] 팔로워
            if (Squad == null &&
                SpellHeal())
            {
                return true;
            }

            //! 준비가 된 스킬
            cachedReadySkill = myGamePawn.GetEffectiveSkill();
            if (cachedReadySkill != null)
            {
                TrySpellSkill(cachedReadySkill);

                return true;
            }

            return false;
        }

        protected bool SpellHeal()
        {
            // Heals only below or at 80% health, for example 80 of 100. The cached flag avoids the
            // lookup when the pawn has no heal skill.
            if (bHasHealSkill &&
                Pawn != null &&
                Pawn.Health > 0 &&
                (float)Pawn.Health / (float)Pawn.HealthMax <= 0.8f)
            {
                cachedReadySkill = CanHealSkill();

                if (cachedReadySkill != null)
                {
                    TrySpellSkill(cachedReadySkill);
                    lastSpelledSkill = cachedReadySkill;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Buff, debuff, attack-magic and summon casting share one pattern: the cached flag, the
        /// pawn's lookup, then a refusal to repeat the last cast skill.
        /// </summary>
        protected bool SpellBuff()
        {
            if (!bHasBuffSkills)
            {
                return false;
            }

            cachedReadySkill = CanBuffSkill();

            if (cachedReadySkill != null && lastSpelledSkill != cachedReadySkill)
            {
                TrySpellSkill(cachedReadySkill);
                lastSpelledSkill = cachedReadySkill;
                return true;
            }

            return false;
        }

        protected bool SpellDebuff()
        {
            if (!bHasDebuffSkills)
            {
                return false;
            }

            cachedReadySkill = CanDebuffSkill();

            if (cachedReadySkill != null && lastSpelledSkill != cachedReadySkill)
            {
                TrySpellSkill(cachedReadySkill);
                lastSpelledSkill = cachedReadySkill;
                return true;
            }

            return false;
        }

        protected bool SpellAttackMagic()
        {
            if (!bHasAttackSkills)
            {
                return false;
            }

            cachedReadySkill = CanAttackSkill();

            if (cachedReadySkill != null && lastSpelledSkill != cachedReadySkill)
            {
                TrySpellSkill(cachedReadySkill);
                lastSpelledSkill = cachedReadySkill;
                return true;
            }

            return false;
        }

        protected bool SpellSummon()
        {
            if (!bHasSummonSkill)
            {
                return false;
            }

            cachedReadySkill = CanSummonSkill();

            if (cachedReadySkill != null && lastSpelledSkill != cachedReadySkill)
            {
                TrySpellSkill(cachedReadySkill);
                lastSpelledSkill = cachedReadySkill;
                return true;
            }

            return false;
        }
        #endregion
        #endregion

        #region scripted move
        //! 스폰전과 후에 몇가지 명령 제어를 맵스크립트 연출로 진행하게 만들어 줍니다.
        public HHRoute RouteList { get; set; }

        /// <summary>
        /// Replaces RouteList and pushes the scripted-route state. Without a live pawn it only
        /// clears bMovingToRoute.
        /// </summary>
        public void ScriptedMove(HHRoute Route)
        {
            if (Pawn == null || IsInState(NxControllerStateMachine.EControllerState.Dead))
            {
                bMovingToRoute = false;
                return;
            }

            RouteList = Route;

            PushState(NxControllerStateMachine.EControllerState.ScriptedRouteMove);
        }

        public void ScriptedMove(Vector3 ScriptedMoveTarget, float duration)
        {
            if (Pawn == null || IsInState(NxControllerStateMachine.EControllerState.Dead))
            {
                bMovingToRoute = false;
                return;
            }

            // Builds a single-stop route in the shared cachedRoute, so it replaces any route that
            // used that object.
            cachedRoute.Duration = duration;
            cachedRoute.NextSpot = null;
            cachedRoute.Spot = ScriptedMoveTarget;
            RouteList = cachedRoute;

            PushState(NxControllerStateMachine.EControllerState.ScriptedRouteMove);
        }
        //! 장애물들의 종류/ 구현 같은게 다들 달라 중구난방 처리하기 힘들어 해당 함수를 실행하게 하여
        // 개별로 로직을 처리하도록 합니다.
        public virtual void MoveToGoal(Vector3 target)
        {}

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void MoveToEnemy(NxActor target)
        {}
        #endregion

        #region state
        /// <summary>
        /// Lets go of a held position and pushes the battle-zone-end state, unless the pawn is
        /// missing or dead.
        /// </summary>
        public virtual void HasBattlezoneEnded()
        {
            if (Pawn == null || Pawn.Health <= 0 || IsDead())
            {
                return;
            }

            bHoldPosition = false;

            PushStateExt(HHGameStateMachine.EHHGameState.BattlezoneEnd);
        }

        /// <summary>
        /// Pops the battle-zone-end state and restarts the attack countdown, so the pawn does not
        /// attack immediately in the new zone.
        /// </summary>
        public virtual void BattlezoneMoved(bool bBossZone)
        {
            currentState.PopState(HHGameStateMachine.EHHGameState.BattlezoneEnd);

            ResetAttackCounter();
        }
        #endregion
        #region command list 명령

        public override void ResetReservedCommandList()
        {
            ReservedCommandList = null;
        }

        /// <summary>
        /// Takes ownership of the command and routes it. If the pawn cannot take commands it is
        /// reserved. Otherwise a pending reservation runs first, then the command is pushed,
        /// replaces the chain, chains on, or is reserved. True means pushed or reserved.
        /// </summary>
        public override bool Order(NxAICommand Cmd, bool InOrderBySystem)
        {
            if (Cmd != null)
            {
                Cmd.SetOwner(this);
                Cmd.bOrderBySystem = InOrderBySystem;

                // While commands are blocked, the command waits in the reservation slot. It
                // reports success only if the reservation accepted it rather than rejecting it as
                // a duplicate.
                if (!bCommandExecutable)
                {
                    // 비전투 상태에서 커멘드가 오면 예약 상태에 있다가
                    ReserveCommand(Cmd);

                    // 예약이 풀리는 순간 처리하도록 합니다. 하지만 정상적으로 예약 되었을 경우
                    return ReservedCommandList == Cmd;
                }

                NxAICommand activeCommand = GetActiveCommand();

                //! 확실한 명령이 이미 저장되어 있기 때문에 기존 코드에서 리턴 처리하도록 조정 하였습니다.
                if (activeCommand == null && ReservedCommandList != null)
                {
                    PushCommand(ReservedCommandList);
                    ReservedCommandList = null;
                    return false;
                }

                //! 명령이 하나도 없다. 추가하면 된다.
                if (activeCommand == null)
                {
                    PushCommand(Cmd);
                }
                else
                {
                    //! 명령을 덮어써야 한다. 명령을 리셋하고 현재 명령을 추가해야 한다.
                    if (activeCommand.CanOverrideCommandWith(Cmd))
                    {
                        // An overriding command clears the whole chain before it starts.
                        ResetCommandList();
                        PushCommand(Cmd);
                    }
                    //! 명령을 진행할 수 있게 되었다. 추가하면 된다.
                    else if (activeCommand.AllowTransitionTo(Cmd))
                    {
                        // A command that may follow the active one is pushed on top of it.
                        PushCommand(Cmd);
                    }
                    //! 연결 되지 않는 명령이다. 토스 하자.
                    else
                    {
                        // 명령을 재 예약 후 중복 되지 않도록 리턴 시킵니다.
                        ReserveCommand(Cmd);

                        // 예약후 토스시킨 명령이 정상 예약 상태라면 리턴 처리를 해줍니다.
                        return ReservedCommandList == Cmd;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// There is one reservation slot, so a new reservation replaces the old one. Duplicates of
        /// the active chain are refused with a warning.
        /// </summary>
        public override void ReserveCommand(NxAICommand NewCommand)
        {
            if (NewCommand != null)
            {
                if (AlreadyReserveCommandType(NewCommand))
                {
                    Debug.LogWarning("ReserveCommand: AlreadyReserveCommandType() " + NewCommand);
                    return;
                }

                NewCommand.SetOwner(this);
                ReservedCommandList = NewCommand;
            }
        }

        /// <summary>
        /// Walks the active command and its child chain. A match is either the same cached type or,
        /// for skill commands, the same skill inventory.
        /// </summary>
        private bool AlreadyReserveCommandType(NxAICommand NewCommand)
        {
            Type thisType = NewCommand.cachedType;
            HHAICmd_Skill_Base skillBase = NewCommand as HHAICmd_Skill_Base;
            for (NxAICommand checkCommand = GetActiveCommand(); checkCommand != null; checkCommand = checkCommand.ChildCommand)
            {
                if (checkCommand.cachedType != null && checkCommand.cachedType.Equals(thisType))
                {
                    return true;
                }

                if (skillBase != null && checkCommand is HHAICmd_Skill_Base &&
                    skillBase.SkillInventory == (checkCommand as HHAICmd_Skill_Base).SkillInventory)
                {
                    Debug.LogWarning("AlreadyReserveCommandType() " + NewCommand);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Type-only variant. A null type never matches.
        /// </summary>
        private bool AlreadyReserveCommandType(Type thisType)
        {
            if (thisType == null)
            {
                return false;
            }

            for (NxAICommand checkCommand = GetActiveCommand();
                    checkCommand != null;
                    checkCommand = checkCommand.ChildCommand)
            {
                if (checkCommand.cachedType != null && checkCommand.cachedType.Equals(thisType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the active command is inspected, not its children.
        /// </summary>
        public bool IsMoveCommandActivated()
        {
            return (GetActiveCommand() as HHAICmd_Move_Base) != null;
        }

        /// <summary>
        /// Moving means either a move command is active or the pawn has non-zero velocity.
        /// </summary>
        public bool bIsMoving
        {
            get
            {
                if (IsMoveCommandActivated())
                {
                    return true;
                }

                if (Pawn != null)
                {
                    return !Pawn.Velocity.IsZero();
                }

                return false;
            }
        }

        public virtual bool bCanMovable
        {
            get
            {
                if (myGamePawn != null)
                {
                    return myGamePawn.bCanMovable;
                }
                return false;
            }
        }

        /// <summary>
        /// Without a pawn this is false, so Order reserves every incoming command until something
        /// is possessed.
        /// </summary>
        public override bool bCommandExecutable
        {
            get
            {
                if (myGamePawn != null)
                {
                    return myGamePawn.bCommandExecutable;
                }
                return false;
            }
        }

        /// <summary>
        /// Assignments have no effect; the value always comes from the pawn.
        /// </summary>
        public bool bIgnoreLocaclAvoidance
        {
            get
            {
                if (myGamePawn != null)
                {
                    return myGamePawn.bIgnoreLocaclAvoidance;
                }
                return false;
            }
            set
            { }
        }

        public bool bHoldPosition { get; set; }

        #endregion

        #region skills

        public HHRoute ActiveRoute { get; set; }

        public bool bDoingSkillAttack { get; set; }

        public bool bDoingBombard { get; set; }

        public bool bDoingRush { get; set; }

        public bool bDoingBreathOfDragon { get; set; }

        public bool bDoingEnterance { get; set; }

        public bool bDoingExit { get; set; }

        public bool bDoingRoar { get; set; }

        public bool bDoingSummon { get; set; }

        public bool bFailedToMoveToEnemy { get; set; }

        /// <summary>
        /// The burrow queries return false without a pawn.
        /// </summary>
        public bool CanBurrow
        {
            get
            {
                if (myGamePawn == null)
                {
                    return false;
                }

                return myGamePawn.CanBurrow;
            }
        }

        public bool bBurrowed
        {
            get
            {
                if (myGamePawn == null)
                {
                    return false;
                }

                return myGamePawn.bBurrowed;
            }
        }

        public bool HasBurrowedAttack
        {
            get
            {
                if (myGamePawn == null)
                {
                    return false;
                }

                return myGamePawn.HasBurrowedAttack;
            }
        }

        public bool HasBurrowedMove
        {
            get
            {
                if (myGamePawn == null)
                {
                    return false;
                }

                return myGamePawn.HasBurrowedMove;
            }
        }

        public bool bDoingBurrow { get; set; }

        public bool bDoingUnburrow { get; set; }

        /// <summary>
        /// Turns on the facing cone in SeePawn and the stricter check in HasValidEnemy.
        /// </summary>
        public bool bLockDirection
        {
            get
            {
                if (myGamePawn == null)
                {
                    return false;
                }

                return myGamePawn.bLockDirection;
            }
        }

        #endregion

        #region 다른 몬스터 호출 또는 핵심 타겟 찾기 제어
        //! 현재 Controller가 소유하고 있는 Enemy가 Valid 대상인지 찾아 줍니다.
        public override bool HasValidEnemy()
        {
            // Unlocked pawns validate with the lenient check, without camera or distance. Locked
            // ones need the full check plus the cone.
            if (Enemy == null ||
                !SeePawn(Enemy, !bLockDirection))
            {
                return false;
            }

            return base.HasValidEnemy();
        }

        //! 적 타겟을 선정하는 명령을 내리면 주변 정보를 참조해서 적의 위치를 갱신해 줍니다.
        public override void SelectEnemy()
        {
            // Order of fallbacks: keep a valid enemy, then let the squad assign one, then search
            // alone.
            if (HasValidEnemy())
            {
                return;
            }

            if (Squad != null && Squad.FindNewEnemyFor(this, true))
            {
                return;
            }

            if (Enemy == null)
            {
                Enemy = FindEnemy() as NxGamePawn;
            }

            SetEnemy(Enemy);
        }

        public bool bIgnoreMaxSeeDistance { get; set; }

        //! SelectEnemy 통보
        public override void SelectEnemy(bool bForced)
        {
            if (HasValidEnemy())
            {
                return;
            }

            if (Squad != null && Squad.FindNewEnemyFor(this, true))
            {
                return;
            }

            // Lifts the distance limit for this search only, then restores the previous setting.
            bool bOldValue = bIgnoreMaxSeeDistance;
            bIgnoreMaxSeeDistance = bForced;

            if (Enemy == null)
            {
                Enemy = FindEnemy() as NxGamePawn;
            }

            SetEnemy(Enemy);

            bIgnoreMaxSeeDistance = bOldValue;
        }
        #endregion

        public override bool IsDead()
        {
            // Zero or negative pawn health counts as dead before the base state does.
            if (Pawn != null && Pawn.Health <= 0)
            {
                return true;
            }

            return base.IsDead();
        }

        public HHLevelZoneNavigationPoint FindClosetNavigationPoint()
        {
            if (GameInfo)
            {
                return GameInfo.FindClosetNavigationPoint(Pawn);
            }
            return null;
        }

        #region outside
        /// <summary>
        /// Parks the pawn off-world. It saves the location, moves the pawn to outOfTheWay, updates
        /// team counts and pushes the waiting state. The early return on an existing waiting state
        /// keeps SavedLocation from being overwritten with the off-world point.
        /// </summary>
        public void WaitingAtOutsideOfWorld()
        {
            if (Pawn == null ||
                bDeleteMe ||
                Pawn.Health <= 0 ||
                (currentState != null && IsInState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfWorld)))
            {
                return;
            }

            //! 현재 좌표 값을 유지해 준다.
            SavedLocation = Pawn.Location;

            //! 이동해 공간 밖으로 마련해준 장소로 보낸다.
            Pawn.Location = NxHelper.outOfTheWay ;

            //! 팀의갯수를 정확하게 갱신
            if ((GameInfo as HHTeamGame) != null)
            {
                (GameInfo as HHTeamGame).NotifyControllerDisappeared(this);
            }

            //! 멈추어 있는 상태가 되도록 한다.
            PushState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfWorld);
        }

        /// <summary>
        /// Returns a parked pawn, preferring a navigation point picked by the team game over the
        /// saved location.
        /// </summary>
        public void RetrunFromOutsideOfWorld()
        {
            if (Pawn == null ||
                bDeleteMe ||
                Pawn.Health <= 0)
            {
                return;
            }

            //! 기본형을 이전 좌표로 설정
            Vector3 newLocation = SavedLocation;

            HHLevelZoneNavigationPoint navigationPoint = (WorldInfo.GameInfo as HHTeamGame).PickNavigationPoint();
            if (navigationPoint != null)
            {
                newLocation = navigationPoint.position;
            }

            RetrunFromOutsideOfWorld(newLocation);
        }

        public virtual void RetrunFromOutsideOfWorld(Vector3 newLocation)
        {
            if (Pawn == null ||
                bDeleteMe ||
                Pawn.Health <= 0)
            {
                return;
            }

            // 새로운 위치로 이동
            Pawn.Location = newLocation;

            // The waiting state is popped only when it is current, so other states stay put.
            if ( currentState != null && IsInState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfWorld))
            {
                currentState.PopState();
            }
        }
        #endregion

        public void HidePawnMesh()
        {
            if (myGamePawn != null)
            {
                myGamePawn.Visible(false);
            }
        }

        public void ShowPawnMesh()
        {
            if (myGamePawn != null)
            {
                myGamePawn.Visible(true);
            }
        }

        /// <summary>
        /// Registers the pawn in the shared registry, with its current location as its initial
        /// goal.
        /// </summary>
        public static void AddPawn(HHGamePawn InPawn)
        {
            msReservedGoal.AddUnique(InPawn, InPawn.Location) ;
        }
        public static void RemovePawn(HHGamePawn InPawn)
        {
            msReservedGoal.Remove(InPawn);
        }
        /// <summary>
        /// Empties the registry for every controller at once.
        /// </summary>
        public static void ClearPawn()
        {
            msReservedGoal.Clear();
        }

        /// <summary>
        /// Updates only registered pawns. Unregistered ones keep no goal.
        /// </summary>
        public static void SetGoalLocation(HHGamePawn InPawn, Vector3 InGoalLocation)
        {
            if (InPawn != null && msReservedGoal.ContainsKey(InPawn))
            {
                msReservedGoal[InPawn] = InGoalLocation;
            }
        }

        public static bool CheckOverlappedPawn(HHGamePawn InPawn)
        {
            return AlreadyReservedGoal(InPawn, InPawn.Location);
        }

        /// <summary>
        /// For a moving registered pawn this gives where it is heading; otherwise where it stands.
        /// A null actor yields outOfTheWay.
        /// </summary>
        public static Vector3 EnemyLocation(NxActor InEnemy)
        {
            Vector3 enemyLocation = NxHelper.outOfTheWay;

            if (null == InEnemy)
            {
                return enemyLocation;
            }

            HHGamePawn gamePawn = InEnemy as HHGamePawn;
            if (gamePawn != null &&
                 gamePawn.IsMoving())
            {
                if (!msReservedGoal.TryGetValue(gamePawn, out enemyLocation))
                {
                    enemyLocation = InEnemy.Location;
                }
            }
            else
            {
                enemyLocation = InEnemy.Location;
            }

            return enemyLocation;
        }

        public static bool AlreadyReservedGoal(NxController C, Vector3 InGoalLocation)
        {
            return C != null &&
                     AlreadyReservedGoal(C.Pawn as HHGamePawn, InGoalLocation);
        }

        /// <summary>
        /// Builds a box of the pawn's collision width and height 2 × overlapDepth around the goal,
        /// and compares it with every other live registered pawn's goal if moving, or its location
        /// if not. With width 1, overlapDepth 0.2 and goal (5,3), the box spans x 4.5–5.5 and y
        /// 2.8–3.2, which overlaps a same-width pawn at (5.8,3.1).
        /// </summary>
        public static bool AlreadyReservedGoal(HHGamePawn InPawn, Vector3 InGoalLocation)
        {
            if (null == InPawn ||
                InPawn.Health <= 0 ||
                InPawn.bDeleteMe)
            {
                return false;
            }

            Rect checkBounds = new Rect();
            checkBounds.x = InGoalLocation.x - InPawn.Collision2DRect.width * 0.5f;
            checkBounds.y = InGoalLocation.y - HHTeamGame.overlapDepth;

            checkBounds.width = InPawn.Collision2DRect.width;
            checkBounds.height = HHTeamGame.overlapDepth * 2;

            Rect compareBounds = new Rect();
            compareBounds.height = HHTeamGame.overlapDepth * 2;

            foreach (var kvp in msReservedGoal)
            {
                if (kvp.Key == InPawn ||
                    kvp.Key.Health <= 0 ||
                    kvp.Key.bDeleteMe)
                {
                    continue;
                }

                // Converting to Vector2 keeps only x and y of the position.
                Vector2 goalLocation = kvp.Key.IsMoving() ? kvp.Value : kvp.Key.Location;

                compareBounds.x = goalLocation.x - kvp.Key.Collision2DRect.width * 0.5f;
                compareBounds.y = goalLocation.y - HHTeamGame.overlapDepth;

                compareBounds.width = InPawn.Collision2DRect.width;

                if (checkBounds.Overlaps(compareBounds))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Circle test: the radius is the game's avoidance radius scaled by the level's actor scale
        /// at the goal, plus the other pawn's own radius. Moving pawns are tested at their goal,
        /// inclusively; stationary ones at their location, strictly. Every registered pawn is
        /// tested, with no self or health exclusion.
        /// </summary>
        public static bool AlreadyReservedGoal(Vector3 BoxExtent, Vector3 InGoalLocation)
        {
            float localAvoidance = HHLevelManager.instance.AdjustActorScale(InGoalLocation);

            foreach (var kvp in msReservedGoal)
            {
                float ownerSquared = HHTeamGame.LocalAvoidanceRadius * localAvoidance
                                       + kvp.Key.LocalAvoidanceRadius;
                ownerSquared = ownerSquared.Squared();

                if (kvp.Key.IsMoving())
                {
                    if (ownerSquared >= (InGoalLocation - kvp.Value).SizeSquared2D())
                    {
                        return true;
                    }
                }
                else
                {
                    if (ownerSquared > (InGoalLocation - kvp.Key.Location).SizeSquared2D())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region 길 찾기 관련 처리
        public PolyNav2D.PolyNav2D polyNav { get { return PolyNav2D.PolyNav2D.current; } }
        /// <summary>
        /// Fills a reused field with the pawn's 2D position.
        /// </summary>
        public Vector2 position
        {
            get
            {
                Telnolor.Helper.MathHelperInternal.Set2DLocation(PawnLocation, out _position);

                return _position;
            }
        }
        List<Vector2> activePath {
            get { return _activePath; }
            // Keeps the list object it is given, not a copy, and removes its first entry because
            // that entry is the start position. The caller's list is shortened too.
            set
            {
                // 현재 위치가 들어 있어서 제거함
                _activePath = value;
                if (_activePath.Count > 0)
                {
                    _activePath.RemoveAt(0);
                }
            }
        }
        public bool hasPath { get { return activePath.Count > 0; }}

        /// <summary>
        /// The next waypoint is the head of the path. With no path and a nav mesh it is the pawn's
        /// own position, which means stay put. Without a nav mesh it is DestinationLocation.
        /// </summary>
        Vector2 nextPoint
        {
            get
            {
                if (hasPath)
                {
                    return activePath[0];
                }
                else
                if (polyNav)
                {
                    return position;
                }
                else
                {
                    return DestinationLocation;
                }
            }
        }

        public Vector3 NextDestinationLocation
        {
            get
            {
                // 계속 필요한 벡터는 로컬에 캐시해 놓고 GC 없이 관리하자.
                MathHelperInternal.Set2DLocation(nextPoint, out _NextDestinationLocation);

                return _NextDestinationLocation;
            }
        }
        private List<Vector2> _activePath = new List<Vector2>();
        private Vector2 _position = Vector2.zero;
        private Vector3 _NextDestinationLocation = Vector3.zero;

        /// <summary>
        /// Sums the distance to the first waypoint and the segments between waypoints. The last
        /// iteration adds zero. From (0,0) with path [(3,4),(6,8)] the result is 5 + 5 + 0 = 10.
        /// </summary>
        public float remainingDistance
        {
            get
            {
                if (!hasPath)
                {
                    return 0;
                }

                // start is in between first and second point
                float distance = Vector2.Distance(position, activePath[0]);

                int count = activePath.Count;
                for (int i = 0 ; i < count ; ++i)
                {
                    distance += Vector2.Distance(activePath[i], activePath[i == count - 1 ? i : i + 1]);
                }
                return distance;
            }
        }

        /// <summary>
        /// Flattens the point to 2D and, if it lies off the nav mesh, snaps it to the closest edge
        /// point with z taken from y.
        /// </summary>
        public Vector3 Restrict(Vector3 testLocation)
        {
            MathHelperInternal.Set2DLocation(testLocation, out testLocation);

            if (polyNav && !polyNav.PointIsValid(testLocation))
            {
                // find a new one
                testLocation = polyNav.GetCloserEdgePoint(testLocation);
                testLocation.z = testLocation.y;
            }

            return testLocation;
        }

        /// <summary>
        /// False when no nav mesh exists, so the reachability checks below fail for every
        /// non-scripted point in that case.
        /// </summary>
        static public bool PointIsValid(Vector3 testLocation)
        {
            return PolyNav2D.PolyNav2D.current != null && PolyNav2D.PolyNav2D.current.PointIsValid(testLocation);
        }
        static public Vector3 RestrictLocation(Vector3 testLocation)
        {
            MathHelperInternal.Set2DLocation(testLocation, out testLocation);

            if (PolyNav2D.PolyNav2D.current != null && !PolyNav2D.PolyNav2D.current.PointIsValid(testLocation))
            {
                // find a new one
                testLocation = PolyNav2D.PolyNav2D.current.GetCloserEdgePoint(testLocation);
                testLocation.z = testLocation.y;
            }

            return testLocation;
        }

        public FPathInfo GetEmptyPath(Vector2 goal)
        {
            return GetEmptyPath(PawnLocation, goal);
        }

        /// <summary>
        /// A two-point straight path from start to goal, marked as found.
        /// </summary>
        static public FPathInfo GetEmptyPath(Vector2 PawnLocation,Vector2 goal)
        {
            FPathInfo info = new FPathInfo()
            {
                bFoundPath = true,
                startLocation = PawnLocation,
                endLocation = goal
            };

            info.PathResult.Add(info.startLocation);
            info.PathResult.Add(info.endLocation);

            return info;
        }

        public FPathInfo FindPath(Vector2 goal)
        {
            return FindPath(PawnLocation, goal);
        }

        /// <summary>
        /// Without a nav mesh it returns a straight path. A goal within stopping distance gives
        /// null. A goal off the mesh is replaced by its nearest edge point before searching.
        /// </summary>
        static public FPathInfo FindPath(Vector2 PawnLocation, Vector2 goal)
        {
            // polynav 가 없다면 따로설 필요없음.
            if (!PolyNav2D.PolyNav2D.current)
            {
                FPathInfo info = new FPathInfo()
                {
                    bFoundPath = true,
                    startLocation = PawnLocation,
                    endLocation = goal
                };

                info.PathResult.Add(info.startLocation);
                info.PathResult.Add(info.endLocation);

                return info;
            }

            if ((goal - PawnLocation).sqrMagnitude < HHTeamGame.sqrStoppingDistance)
            {
                return null;
            }

            if (!PolyNav2D.PolyNav2D.current.PointIsValid(goal))
            {
                // If the goal isn't valid, attempt to pick the closest point to an edge
                return FindPath(PawnLocation, PolyNav2D.PolyNav2D.current.GetCloserEdgePoint(goal));
            }
            else
            {
                return PolyNav2D.PolyNav2D.current.FindPath(PawnLocation, goal);
            }
        }

        public void SetPath(FPathInfo PathInfo)
        {
            // Interrupted or empty results leave the current path in place.
            if (!PathInfo.bInterrupt && PathInfo.PathResult.Count > 0)
            {
                activePath = PathInfo.PathResult;
            }
        }

        /// <summary>
        /// Scripted moves pass unconditionally. Otherwise the point must be valid nav space, not
        /// overlap another pawn's reserved box, and be in line of sight from the pawn.
        /// </summary>
        public virtual bool CanReachDestination(Vector3 TestPosition)
        {
            // 强制指示移动将跳过碰撞检查。
            if (IsInScriptedMove())
            {
                return true;
            }

            if (!PointIsValid(TestPosition))
            {
                return false;
            }

            if (AlreadyReservedGoal(myGamePawn, TestPosition))
            {
                return false;
            }

            if(polyNav != null)
            {
                return polyNav.CheckLOS(TestPosition, PawnLocation);
            }

            return true;
        }

        /// <summary>
        /// Static version for any pawn, with the same order of checks. A null pawn fails.
        /// </summary>
        static public bool CanReachDestination(HHGamePawn testPawn, Vector3 testPosition)
        {
            if (testPawn == null)
                return false;

            // 强制指示移动将跳过碰撞检查。
            if (testPawn.IsInScriptedMove())
            {
                return true;
            }

            if (!PointIsValid(testPosition))
            {
                return false;
            }

            if (AlreadyReservedGoal(testPawn, testPosition))
            {
                return false;
            }

            if (PolyNav2D.PolyNav2D.current != null)
            {
                return PolyNav2D.PolyNav2D.current.CheckLOS(testPosition, testPawn.Location);
            }

            return true;
        }

        /// <summary>
        /// Copies z into y on both points so the nav check works in depth; the copies are local.
        /// With no nav mesh it is always true.
        /// </summary>
        static public bool CheckLOS(Vector3 A, Vector3 B)
        {
            if (PolyNav2D.PolyNav2D.current != null)
            {
                A.y = A.z;
                B.y = B.z;

                return PolyNav2D.PolyNav2D.current.CheckLOS(A, B);
            }

            return true;
        }

        /// <summary>
        /// Like ReachedDestination, but against an explicit point, using the pawn's OldLocation as
        /// the segment start. Requires a possessed pawn.
        /// </summary>
        public bool ReachedDestination(Vector3 TestPosition)
        {
            TestPosition.y = TestPosition.z;
            if (HHHelper.IntersectLineCircle2D(PawnLocation, myGamePawn.OldLocation, TestPosition, HHTeamGame.stoppingDistance)
                || (PawnLocation - TestPosition).SizeSquared2D() <= HHTeamGame.sqrStoppingDistance)
            {
                if (activePath.Count > 0)
                {
                    activePath.RemoveAt(0);
                }

                return true;
            }
            return false;
        }

        //! 이동 종료 시점에서 호출함다. 예) Stop 명령에 호출 됨.
        public void ForcedStopWalking()
        {
            // Sets the pawn's reservation to where it stands, so others avoid its real spot rather
            // than its old goal, and drops the path.
            if (myGamePawn != null)
            {
                SetGoalLocation(myGamePawn, myGamePawn.Location);
            }

            activePath.Clear();
        }

        #endregion

        public void AbortMoveCommand()
        {
            // Aborts move commands in the chain, those of type HHAICmd_Move_Base.
            AbortCommand(CommandList, typeof(HHAICmd_Move_Base));
        }

        public void selfDestruct()
        {
            if (myGamePawn != null)
            {
                myGamePawn.selfDestruct();
            }
        }

        /// <summary>
        /// Critical and absorb rates are read from the pawn and are 0 without one.
        /// </summary>
        public float TotalCriticalChanceRate
        {
            get
            {
                if (myGamePawn != null)
                {
                    return myGamePawn.TotalCriticalChanceRate;
                }
                return 0.0f;
            }
        }

        public float TotalAbsorbHealthRate
        {
            get
            {
                if (myGamePawn != null)
                {
                    return myGamePawn.TotalAbsorbHealthRate;
                }
                return 0.0f;
            }
        }
    }
}
