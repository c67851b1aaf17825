using System;
using System.Text;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A human player's controller: it owns the player's camera (PlayerCamera under
	/// PlayerCameraTransform), the HUD, and the view target that the camera follows. Every player
	/// controller is also in the list that starts at AllPlayerControllers (follow NextPC).
	/// </summary>
	public class NxPlayerController : NxController
	{
		public static NxPlayerController AllPlayerControllers { get; private set; }
		public NxPlayerController NextPC { get; private set; }
		bool m_bInPCList;

		/// <summary>The state a living player walks in.</summary>
		public object PlayerWalkingState = NxControllerStateMachine.EControllerState.PlayerWalking;

		public Core.NxHUD MyHUD { get; protected set; }
		public Camera PlayerCamera { get; protected set; }
		public Transform PlayerCameraTransform { get; protected set; }
		/// <summary>The actor the camera follows when there is no Focus (the own pawn, normally).</summary>
		public NxActor ViewTarget { get; protected set; }
		/// <summary>The camera's field of view (orthographic size for a 2D camera).</summary>
		public float FOVAngle = 90f;

		public NxPlayerController()
		{
			bIsPlayer = true;
		}

		public override object InitialState
		{
			get { return PlayerWalkingState; }
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			if (!m_bInPCList)
			{
				m_bInPCList = true;
				NextPC = AllPlayerControllers;
				AllPlayerControllers = this;
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (PlayerCamera == null && isLocalPlayerController())
				InitPlayerCamera();
		}

		void RemoveFromPCList()
		{
			if (!m_bInPCList)
				return;
			m_bInPCList = false;
			NxPlayerController previous = null;
			for (NxPlayerController PC = AllPlayerControllers; PC != null; previous = PC, PC = PC.NextPC)
			{
				if (PC != this)
					continue;
				if (previous == null)
					AllPlayerControllers = NextPC;
				else
					previous.NextPC = NextPC;
				break;
			}
			NextPC = null;
		}

		public override void OnPreDestroy()
		{
			RemoveFromPCList();
			base.OnPreDestroy();
		}

		public override void OnDestroy()
		{
			RemoveFromPCList();
			base.OnDestroy();
		}

		/// <summary>The controller of this device's player.</summary>
		public override bool isLocalPlayerController()
		{
			return isMine;
		}

		/// <summary>Finds (or makes) the scene camera that shows this player's view.</summary>
		protected virtual void InitPlayerCamera()
		{
			PlayerCamera = Camera.main;
			if (PlayerCamera == null)
			{
				var cameraObject = new GameObject("MainCamera");
				cameraObject.tag = "MainCamera";
				PlayerCamera = cameraObject.AddComponent<Camera>();
			}
			PlayerCameraTransform = PlayerCamera.transform;
		}

		/// <summary>Replaces the player's HUD by a new one of type newHUDType.</summary>
		public virtual void SetHUD(Type newHUDType)
		{
			if (newHUDType == null || !typeof(Core.NxHUD).IsAssignableFrom(newHUDType))
				return;
			if (MyHUD != null)
				MyHUD.NxDestroy();
			MyHUD = NxHelper.SpawnLocal<Core.NxHUD>(newHUDType, Location, Quaternion.identity, this);
		}

		/// <summary>The camera follows newViewTarget (the own pawn when null).</summary>
		public virtual void SetViewTarget(NxActor newViewTarget)
		{
			if (newViewTarget == null)
				newViewTarget = Pawn;
			if (ViewTarget == newViewTarget)
				return;
			if (ViewTarget != null)
				ViewTarget.EndViewTarget(this);
			ViewTarget = newViewTarget;
			if (ViewTarget != null)
				ViewTarget.BecomeViewTarget(this);
		}

		public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
		{
			base.Possess(inPawn, bVehicleTransition);
			if (Pawn != null)
				SetViewTarget(Pawn);
		}

		public override void UnPossess()
		{
			if (ViewTarget != null && ViewTarget == Pawn)
				SetViewTarget(null);
			base.UnPossess();
		}

		/// <summary>
		/// The controller's own camera: it eases towards its view target (or pawn), keeping its
		/// rotation and depth. True when it placed the camera.
		/// </summary>
		public virtual bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV)
		{
			NxActor target = ViewTarget != null ? ViewTarget : Pawn;
			if (target == null)
				return false;
			Vector3 goal = target.Location;
			out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, goal.x, Mathf.Clamp01(fDeltaTime * 5f));
			out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, goal.y, Mathf.Clamp01(fDeltaTime * 5f));
			return true;
		}

		/// <summary>Runs a console command on this controller (then on its pawn and the game).</summary>
		public virtual bool ConsoleCommand(StringBuilder command)
		{
			if (command == null)
				return false;
			var targets = new System.Collections.Generic.List<object> { this };
			if (Pawn != null)
				targets.Add(Pawn);
			if (WorldInfo != null && WorldInfo.GameInfo != null)
				targets.Add(WorldInfo.GameInfo);
			return NxConsole.Execute(command, targets.ToArray());
		}

		public bool ConsoleCommand(string command)
		{
			return ConsoleCommand(new StringBuilder(command ?? string.Empty));
		}
	}
}
