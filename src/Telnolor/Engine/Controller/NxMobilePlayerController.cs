using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Game;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// The player's controller on a phone: touch input (PlayerInput, of PlayerInputClass; MPI when it
	/// is the mobile one, with the input groups RequireMobileInputGroups), a fixed 1/30 s step for
	/// input, movement and camera, and the player's fire/weapon commands, which go to the current
	/// state (State_StartFire...) of its NxMobilePlayerControllerStateMachine.
	/// </summary>
	public class NxMobilePlayerController : NxPlayerController
	{
		/// <summary>The length of one game frame (the game runs at 30 frames a second).</summary>
		public const float ONE_FRAME_LENGTH = 1f / 30f;

		public NxPlayerInput PlayerInput;
		/// <summary>PlayerInput, when it is touch input.</summary>
		public NxMobilePlayerInput MPI;
		/// <summary>The input groups the player needs (the first one is active at start).</summary>
		public RequieMobileInputGroup[] RequireMobileInputGroups;

		/// <summary>Where the camera is being placed this frame.</summary>
		protected Vector3 out_cachedLocation;
		protected Quaternion out_cachedRotation = Quaternion.identity;

		protected virtual Type PlayerInputClass
		{
			get { return typeof(NxMobilePlayerInput); }
		}

		public override Type StateMachineBehaviourExClass
		{
			get { return typeof(NxMobilePlayerControllerStateMachine); }
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (isLocalPlayerController())
				InitInputSystem();
		}

		/// <summary>Adds the player input (of PlayerInputClass) and its groups of zones.</summary>
		protected virtual void InitInputSystem()
		{
			if (PlayerInput == null)
			{
				Type inputClass = PlayerInputClass;
				if (inputClass == null || !typeof(NxPlayerInput).IsAssignableFrom(inputClass))
					inputClass = typeof(NxMobilePlayerInput);
				PlayerInput = gameObject.AddComponent(inputClass) as NxPlayerInput;
			}
			if (PlayerInput == null)
				return;
			PlayerInput.Controller = this;
			PlayerInput.enabled = true;
			PlayerInput.CurCamera = PlayerCamera;
			MPI = PlayerInput as NxMobilePlayerInput;
			if (MPI == null)
				return;
			if (RequireMobileInputGroups != null)
			{
				for (int i = 0; i < RequireMobileInputGroups.Length; ++i)
				{
					RequieMobileInputGroup group = RequireMobileInputGroups[i];
					if (group == null || MPI.MobileInputGroupsContains(group.GroupName))
						continue;
					var newGroup = new NxMobilePlayerInput.MobileInputGroup();
					newGroup.GroupName = group.GroupName;
					for (int j = 0; group.AssociatedZoneNames != null && j < group.AssociatedZoneNames.Length; ++j)
					{
						NxMobileInputZone zone = MPI.FindorAddZone(group.AssociatedZoneNames[j]);
						if (zone != null)
							newGroup.AssociatedZones.Add(zone);
					}
					MPI.MobileInputGroups.Add(newGroup);
				}
				if (RequireMobileInputGroups.Length > 0 && RequireMobileInputGroups[0] != null)
					MPI.ActivateInputGroup(RequireMobileInputGroups[0].GroupName);
			}
			MPI.InitializeInputZones(true);
		}

		/// <summary>Makes the named group of input zones the active one.</summary>
		public void ActivateInputGroup(string GroupName)
		{
			if (MPI != null)
				MPI.ActivateInputGroup(GroupName);
		}

		protected override void OnFixedUpdate(float deltaTime)
		{
			base.OnFixedUpdate(deltaTime);
			if (bDeleteMe || !isLocalPlayerController())
				return;
			if (PlayerInput != null && PlayerInput.enabled)
			{
				PlayerInput.Tick(ONE_FRAME_LENGTH);
				PlayerInput.PlayerInput(ONE_FRAME_LENGTH);
			}
			PlayerMove(ONE_FRAME_LENGTH);
			if (PlayerCamera != null && PlayerCameraTransform != null)
			{
				AdjustFOV(ONE_FRAME_LENGTH);
				out_cachedLocation = PlayerCameraTransform.position;
				out_cachedRotation = PlayerCameraTransform.rotation;
				if (!(Focus != null && Focus.CalcCamera(ONE_FRAME_LENGTH, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle))
					&& !(ViewTarget != null && ViewTarget.CalcCamera(ONE_FRAME_LENGTH, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle)))
				{
					CalcCamera(ONE_FRAME_LENGTH, ref out_cachedLocation, ref out_cachedRotation, ref FOVAngle);
				}
				ViewShake(ref out_cachedLocation, ONE_FRAME_LENGTH);
				PlayerCameraTransform.position = out_cachedLocation;
				PlayerCameraTransform.rotation = out_cachedRotation;
			}
			if (PlayerInput != null)
				PlayerInput.Tick(-1f);
			if (Pawn != null)
				SetLocation(Pawn.Location);
		}

		public override bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV)
		{
			if (currentState != null && currentState.CalcCamera(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV))
				return true;
			return base.CalcCamera(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV);
		}

		/// <summary>Zooms the camera (the base camera keeps its size).</summary>
		protected virtual void AdjustFOV(float DeltaTime)
		{
			if (PlayerCamera != null && PlayerCamera.orthographic)
				FOVAngle = PlayerCamera.orthographicSize;
		}

		// --- movement: the current state moves the pawn ---
		protected void PlayerMove(float DeltaTime)
		{
			if (currentState != null)
				currentState.PlayerMove(DeltaTime);
		}

		public virtual void ProcessMove(float DeltaTime, Vector3 NewAccel, Vector3 DeltaRot)
		{
			if (currentState != null)
				currentState.ProcessMove(DeltaTime, ref NewAccel, ref DeltaRot);
		}

		/// <summary>Turns the pawn the way it moves (a 2D pawn faces left or right).</summary>
		public virtual void UpdateRotation(float DeltaTime)
		{
			if (Pawn != null && Mathf.Abs(Pawn.Velocity.x) > 1e-3f)
				Pawn.SetFlip(Pawn.Velocity.x < 0f);
		}

		// --- fire and weapons: the current state decides, else the pawn does it ---
		public virtual void StartFire(byte FireModeNum)
		{
			if (!CallState("StartFire", FireModeNum) && Pawn != null)
				Pawn.StartFire(FireModeNum);
		}

		public virtual void StopFire(byte FireModeNum)
		{
			if (!CallState("StopFire", FireModeNum) && Pawn != null)
				Pawn.StopFire(FireModeNum);
		}

		// Weapon changes are the current state's (State_SwitchWeapon...): a pawn has one weapon.
		public virtual void SwitchWeapon(byte index)
		{
			CallState("SwitchWeapon", index);
		}

		public virtual void PrevWeapon()
		{
			if (currentState != null)
				currentState.CallFunction("PrevWeapon");
		}

		public virtual void NextWeapon()
		{
			if (currentState != null)
				currentState.CallFunction("NextWeapon");
		}

		public virtual void ReloadWeapon()
		{
			if (currentState != null)
				currentState.CallFunction("ReloadWeapon");
		}

		bool CallState(string function, byte param)
		{
			if (currentState == null)
				return false;
			Action<byte> cb = currentState.FindFunction<Action<byte>>(function);
			if (cb == null)
				return false;
			cb(param);
			return true;
		}

		// --- damage feedback ---
		public override void NotifyTakeHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum)
		{
			base.NotifyTakeHit(InstigatedBy, HitLocation, Damage, damageType, Momentum);
			DamageShake(Damage, damageType);
		}

		/// <summary>Shakes or flashes the view for damage taken; the base view does not shake.</summary>
		protected virtual void DamageShake(int Damage, string damageType) { }
		protected virtual void DamageShake(int Damage, NxDamageType damageType) { }
		/// <summary>Adds the current shake to the view; the base view does not shake.</summary>
		public virtual void ViewShake(ref Vector3 out_ViewLocation, float DeltaTime) { }
		public virtual void ViewShake(ref Vector3 out_ViewLocation, ref Vector3 out_ViewRotation, float DeltaTime) { }

		public override void SetViewTarget(NxActor newViewTarget)
		{
			base.SetViewTarget(newViewTarget);
			if (PlayerInput != null && PlayerInput.enabled)
				PlayerInput.SetViewTarget(ViewTarget != null ? ViewTarget.transform : transform);
		}
	}
}
