/*
 * Runs the player controller's states for this game, and it mirrors the owning
 * HHPlayerController's camera and zone values through properties that read and write that
 * controller directly. SetOwner caches the controller, its camera, its remote controller and the
 * level manager, and PlayerWalking_EnterState refreshes most of these. AdjustFOV and Gesture pass
 * each call to the handler that FindFunction returns for the current state. The MatchOver state
 * fits all pawns on screen: MatchOver_AdjustFOV works out their extents, the orthographic size and
 * the camera's allowed range, and MatchOver_CalcCamera then eases the camera toward the middle of
 * those extents. Many walking and dead handlers are empty overrides that do not call the base
 * class, so those inputs do nothing here.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Core;
using Telnolor.HiddenHeart.Level;


namespace Telnolor.HiddenHeart
{
  public class HHPlayerControllerStateMachine : NxMobilePlayerControllerStateMachine
  {
    public enum EHHPlayerControllerState
    {
      BattlezoneEnd
    }

    protected HHPlayerController myPC;
    protected HHAIPlayerController remoteController;
    protected Vector3 cachedCameraLocation = Vector3.zero;
    protected Camera PlayerCamera;
    protected Vector3 DefaultCameraPosition = Vector3.zero;
    protected Vector3 destinationPos = Vector3.zero;
    protected NxActor destinationActor;
    /// <summary>
    /// Each forwarding property returns zero, or a zero vector, while myPC is null, and each setter
    /// drops the write in that case, so values only persist once an owner is set.
    /// </summary>
    public float minOrthographicSize
    {
      get { return myPC == null ? 0 : myPC.minOrthographicSize; }
    }
    public float maxOrthographicSize
    {
      get { return myPC == null ? 0 : myPC.maxOrthographicSize; }
    }
    public float orthographicSize
    {
      get { return myPC == null ? 0 : myPC.orthographicSize; }
      set { if ( myPC != null ) { myPC.orthographicSize = value; } }
    }
    public float aspect
    {
      get { return myPC == null ? 0 : myPC.aspect; }
    }
    public float adjustCamYOffset
    {
      get { return myPC == null ? 0 : myPC.adjustCamYOffset; }
    }
    public float adjustCamZOffset
    {
      get { return myPC == null ? 0 : myPC.adjustCamZOffset; }
    }
    /// <summary>
    /// These setters write into myPC, so the extents that MatchOver_AdjustFOV computes stay on the
    /// controller and are shared with anything else that reads it.
    /// </summary>
    protected float maxCollisionRadius
    {
      get { return myPC == null ? 0 : myPC.maxCollisionRadius; }
      set { if ( myPC != null ) { myPC.maxCollisionRadius = value; } }
    }
    protected float maxCollisionHeight
    {
      get { return myPC == null ? 0 : myPC.maxCollisionHeight; }
      set { if ( myPC != null ) { myPC.maxCollisionHeight = value; } }
    }
    protected float minLocataion
    {
      get { return myPC == null ? 0 : myPC.minLocataion; }
      set { if ( myPC != null ) { myPC.minLocataion = value; } }
    }
    protected float maxLocataion
    {
      get { return myPC == null ? 0 : myPC.maxLocataion; }
      set { if ( myPC != null ) { myPC.maxLocataion = value; } }
    }
    protected float minVertLocataion
    {
      get { return myPC == null ? 0 : myPC.minVertLocataion; }
      set { if ( myPC != null ) { myPC.minVertLocataion = value; } }
    }
    protected float maxVertLocataion
    {
      get { return myPC == null ? 0 : myPC.maxVertLocataion; }
      set { if ( myPC != null ) { myPC.maxVertLocataion = value; } }
    }
    protected float ViewLocationMin
    {
      get { return myPC == null ? 0 : myPC.ViewLocationMin; }
      set { if ( myPC != null ) { myPC.ViewLocationMin = value; } }
    }
    protected float ViewLocationMax
    {
      get { return myPC == null ? 0 : myPC.ViewLocationMax; }
      set { if ( myPC != null ) { myPC.ViewLocationMax = value; } }
    }
    protected float ViewVertLocationMin
    {
      get { return myPC == null ? 0 : myPC.ViewVertLocationMin; }
      set { if ( myPC != null ) { myPC.ViewVertLocationMin = value; } }
    }
    protected float ViewVertLocationMax
    {
      get { return myPC == null ? 0 : myPC.ViewVertLocationMax; }
      set { if ( myPC != null ) { myPC.ViewVertLocationMax = value; } }
    }
    public Vector3 CurrentZoneLocation
    {
      get { return myPC == null ? Vector3.zero : myPC.CurrentZoneLocation; }
    }
    public Vector2 CameraBoundaryLeftBottom
    {
      get { return myPC == null ? Vector2.zero : myPC.CameraBoundaryLeftBottom; }
    }
    public Vector2 CameraBoundaryRightTop
    {
      get { return myPC == null ? Vector2.zero : myPC.CameraBoundaryRightTop; }
    }

    protected HHLevelManager LevelManager { get; set; }

    // Use this for common part in the states
    public override void SetOwner( NxActor newOwner )
    {
      base.SetOwner( newOwner );

      // Owner must be an HHPlayerController; otherwise myPC is null and the next line throws.
      // DefaultCameraPosition is copied only here, not on state entry.
      myPC = Owner as HHPlayerController;
      PlayerCamera = myPC.PlayerCamera;
      DefaultCameraPosition = myPC.DefaultCameraPosition;
      remoteController = myPC.remoteController;
      LevelManager = NxSingleton<HHLevelManager>.instance;
    }

    /// <summary>
    /// Per-state cache for the AdjustFOV lookup. The first call after a state change looks the
    /// handler up again, and later calls in the same state reuse it. While currentState is null,
    /// the last cached handler stays in use.
    /// </summary>
    private object lastAdjustFOVState = null;
    private System.Func<float, float, float, bool> cbAdjustFOV;
    public bool AdjustFOV( float DeltaTime, float minOrthographicSize, float maxOrthographicSize )
    {
      if ( currentState != null && lastAdjustFOVState != currentState )
      {
        lastAdjustFOVState = currentState;
        cbAdjustFOV = FindFunction<System.Func<float, float, float, bool>>( "AdjustFOV" );
      }

      // If the state has no AdjustFOV handler, the result is false.
      if ( cbAdjustFOV != null )
        return cbAdjustFOV( DeltaTime, minOrthographicSize, maxOrthographicSize );
      return false;
    }

    #region OVERRIDING_METHODS
    protected override IEnumerator PlayerWalking_EnterState()
    {
      // Re-caches the controller, world info and camera references on entry. The coroutine ends at
      // its first step.
      Controller = Owner as NxController;
      WorldInfo = Owner.WorldInfo;

      myPC = Owner as HHPlayerController;
      PlayerCamera = myPC.PlayerCamera;
      remoteController = myPC.remoteController;

      yield break;
    }

    /// <summary>
    /// Fire input is ignored while walking, but StopFire below is still forwarded to the pawn when
    /// there is one.
    /// </summary>
    protected override void PlayerWalking_StartFire( byte FireModeNum )
    {
    }

    protected override void PlayerWalking_StopFire( byte FireModeNum )
    {
      if ( Controller.Pawn != null )
        Controller.Pawn.StopFire( FireModeNum );
    }

    protected override void PlayerWalking_SwitchWeapon( byte index )
    {
    }

    protected override void PlayerWalking_PrevWeapon()
    {
    }

    protected override void PlayerWalking_NextWeapon()
    {
    }

    protected override void PlayerWalking_ReloadWeapon()
    {
    }

    /// <summary>
    /// Movement, move processing and per-frame update are empty, so the base walking movement never
    /// runs for this controller.
    /// </summary>
    protected override void PlayerWalking_PlayerMove( float DeltaTime )
    {
    }

    protected override void PlayerWalking_ProcessMove( float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot )
    {

    }

    protected override void PlayerWalking_Update()
    {

    }

    protected override void Dead_StartFire( byte FireModeNum )
    {

    }

    protected override void Dead_OnTimer()
    {
    }

    #region BATTLEZONE_END
    protected virtual void BattlezoneEnd_EnterState()
    {
    }

    protected virtual void BattlezoneEnd_Update()
    {

    }

    /// <summary>
    /// Reports a scripted move for the whole time the BattlezoneEnd state is active.
    /// </summary>
    protected bool BattlezoneEnd_IsInScriptedMove()
    {
      return true;
    }

    protected virtual bool BattlezoneEnd_AdjustFOV( float DeltaTime, float minOrthographicSize, float maxOrthographicSize )
    {
      return false;
    }

    protected virtual void BattlezoneEnd_ExitState()
    {

    }
    #endregion

    #region INPLAYMAKERSCENE
    protected virtual void InPlayMakerScene_EnterState()
    {

    }

    protected virtual void InPlayMakerScene_Update()
    {

    }

    protected virtual void InPlayMakerScene_ExitState()
    {

    }
    #endregion

    #region BOSSSPAWNSCENE
    protected virtual void BossSpawnScene_EnterState()
    {

    }

    protected virtual void BossSpawnScene_Update()
    {

    }

    protected virtual bool BossSpawnScene_AdjustFOV( float DeltaTime, float minOrthographicSize, float maxOrthographicSize )
    {
      return false;
    }

    protected virtual void BossSpawnScene_ExitState()
    {

    }
    #endregion

    protected override void RoundEnded_Update()
    {
      // Polled every update; the state changes to MatchOver only after GameInfo reports that the
      // game ended, and any null link in the chain skips the check.
      if ( WorldInfo != null && WorldInfo.GameInfo != null && WorldInfo.GameInfo.bGameEnded )
      {
        GotoState( HHAIControllerStateMachine.EHHAIControllerState.MatchOver );
      }
    }

    #region MATCHOVER
    protected virtual IEnumerator MatchOver_EnterState()
    {
      yield break;
    }

    protected virtual void MatchOver_Update()
    {

    }

    protected virtual bool MatchOver_CalcCamera( float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV )
    {
      // Eases x toward the midpoint of the pawn extents. For example, with min 0 and max 20 the
      // target is 10, and with fDeltaTime 0.02 the lerp factor is 0.03, so from x = 0 the camera
      // moves to 0.3 in that frame. Mathf.Lerp clamps the factor at 1.
      out_CamLoc.x = Mathf.Lerp( out_CamLoc.x, minLocataion + ( ( maxLocataion - minLocataion ) * 0.5f ), fDeltaTime * 1.5f );
      out_CamLoc.y = Mathf.Lerp( out_CamLoc.y, minVertLocataion + ( ( maxVertLocataion - minVertLocataion ) * 0.5f ), fDeltaTime * 1.2f );
      // Pulls the camera back on z by however much the orthographic size exceeds its minimum: an
      // offset of -10 with size 8 and minimum 5 gives z = -13.
      out_CamLoc.z = adjustCamZOffset - ( orthographicSize - minOrthographicSize );
      return true;
    }

    protected virtual bool MatchOver_AdjustFOV( float DeltaTime, float minOrthographicSize, float maxOrthographicSize )
    {
      // While the controller has a Focus, the fit is skipped and the previous extents are left in
      // place.
      if ( myPC.Focus != null )
        return false;

      // The horizontal sentinels make the first pawn replace them. The vertical range starts as a
      // band below minOrthographicSize, and pawns can only widen it.
      minLocataion = 100000f;
      maxLocataion = -100000f;
      minVertLocataion = minOrthographicSize - adjustCamYOffset;
      maxVertLocataion = minOrthographicSize;
      maxCollisionRadius = 0f;
      maxCollisionHeight = 0f;

      Bounds playerBoundingBox;
      // Walks the pawn linked list. With no pawns the horizontal span stays negative, so the
      // vertical term decides the size.
      for ( NxGamePawn curPawn = NxGamePawn.AllPawns; curPawn != null; curPawn = curPawn.NextPawn )
      {
        playerBoundingBox = curPawn.actorBounds;

        if ( playerBoundingBox.extents.x > maxCollisionRadius )
          maxCollisionRadius = playerBoundingBox.extents.x;
        HHGamePawn hhPawn = curPawn as HHGamePawn;
        // cachedCameraLocation is reused as scratch space: it holds the pelvis socket for
        // HHGamePawn and the actor location for any other pawn.
        cachedCameraLocation = hhPawn != null ? hhPawn.PelvisSocketLocation : curPawn.Location;

        if ( cachedCameraLocation.x - playerBoundingBox.extents.x < minLocataion )
          minLocataion = cachedCameraLocation.x - playerBoundingBox.extents.x;
        if ( cachedCameraLocation.x + playerBoundingBox.extents.x > maxLocataion )
          maxLocataion = cachedCameraLocation.x + playerBoundingBox.extents.x;
        // The lower bound uses the pawn's own location minus Unit100, not the pelvis point.
        if ( curPawn.Location.y - HHTeamGame.Unit100 < minVertLocataion )
          minVertLocataion = curPawn.Location.y - HHTeamGame.Unit100;
        if ( cachedCameraLocation.y + playerBoundingBox.extents.y > maxVertLocataion )
          maxVertLocataion = cachedCameraLocation.y + playerBoundingBox.extents.y;
      }

      // Pads both sides by the widest pawn extent seen, on top of each pawn's own extent already
      // included.
      minLocataion -= maxCollisionRadius;
      maxLocataion += maxCollisionRadius;

      // The target half-height is the larger of half the width divided by aspect and half the
      // height. For example, a width of 40 with aspect 2 gives 10 and a height of 12 gives 6, so
      // the target is 10 clamped to the min and max, then eased in with the factor DeltaTime*1.25.
      orthographicSize = Mathf.Lerp( orthographicSize, Mathf.Clamp( Mathf.Max( ( maxLocataion - minLocataion ) * .5f / aspect, ( maxVertLocataion - minVertLocataion ) * .5f ), minOrthographicSize, maxOrthographicSize ), DeltaTime * 1.25f );
      float halfOrthoWid = orthographicSize * aspect;

      // The camera centre may range over the zone bounds inset by half the view width. If the view
      // is wider than the zone the limits cross, and they are swapped: with bounds 0 and 10 and a
      // half width of 8, min 8 and max 2 become 2 and 8.
      ViewLocationMin = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + halfOrthoWid;
      ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryRightTop.x - halfOrthoWid;
      if ( ViewLocationMin > ViewLocationMax )
      {
        ViewLocationMin = ViewLocationMax;
        ViewLocationMax = CurrentZoneLocation.x + CameraBoundaryLeftBottom.x + halfOrthoWid;
      }

      // The same inset applies vertically, with orthographicSize serving as the half height.
      ViewVertLocationMin = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
      ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryRightTop.y - orthographicSize;
      if ( ViewVertLocationMin > ViewVertLocationMax )
      {
        ViewVertLocationMin = ViewVertLocationMax;
        ViewVertLocationMax = CurrentZoneLocation.y + CameraBoundaryLeftBottom.y + orthographicSize;
      }

      return true;
    }

    protected virtual void MatchOver_ExitState()
    {
    }
    #endregion

    #region QUICK_TIME_EVENT
    protected virtual IEnumerator QuickTimeEvent_EnterState()
    {
      yield break;
    }

    /// <summary>
    /// Claims the adjustment as handled without changing the size or the limits.
    /// </summary>
    protected virtual bool QuickTimeEvent_AdjustFOV( float DeltaTime, float minOrthographicSize, float maxOrthographicSize )
    {
      return true;
    }
    #endregion
    #endregion

    public void Gesture( EGesture inGesture )
    {
      if ( currentState != null )
      {
        // Unlike AdjustFOV, the handler is looked up on every call, and nothing happens when no
        // state is active or the state has no Gesture handler.
        System.Action<EGesture> cb = FindFunction<System.Action<EGesture>>( "Gesture" );
        if ( cb != null )
          cb( inGesture );
      }
    }
  }
}
