/*
 * A local player controller that only wires up input and otherwise does nothing: fire, weapon,
 * movement, camera, update and show hooks are overridden as empty bodies that don't call the base
 * versions. It supplies NxEntryPlayerInput as its input type and
 * HHEntryPlayerControllerStateMachine as its state machine class. InitInputSystem attaches the
 * input component and points it back at this controller.
 */
using System;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
    public class HHEntryPlayerController : HHPlayerController
    {
        public HHEntryPlayerController()
        {
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            gameObject.hideFlags = HideFlags.HideInHierarchy;       //使玩家控制器在层级视图中不再被列出
        }

        protected override System.Type PlayerInputClass
        {
            get { return typeof(NxEntryPlayerInput);  }
        }

        public override Type StateMachineBehaviourExClass
        {
            get { return typeof(HHEntryPlayerControllerStateMachine); }
        }

        protected override void OnUpdate(float deltaTime)
        {
            //do nothing
        }

        protected override void OnFixedUpdate(float deltaTime)
        {
            //do nothing
        }

        protected override void ShowSelf()
        {
        }

        protected override void InitInputSystem()
        {
            // Reuses an input component that is already assigned and adds one only when none is
            // set, so repeated calls don't stack components.
            if (PlayerInput == null)
                PlayerInput = gameObject.AddComponent<NxEntryPlayerInput>();

            if (PlayerInput != null)
            {
                PlayerInput.Controller = this;
                PlayerInput.enabled = true;
            }
        }

        public override void StartFire(byte FireModeNum)
        {
        }

        public override void StopFire(byte FireModeNum)
        {
        }

        public override void SwitchWeapon(byte index)
        {
        }

        public override void PrevWeapon()
        {
        }

        public override void NextWeapon()
        {
        }

        public override void ReloadWeapon()
        {
        }

        public override void ProcessMove(float DeltaTime, Vector3 NewAccel, Vector3 DeltaRot)
        {
        }

        /// <summary>
        /// Always reports local, so callers treat this controller as the local player's.
        /// </summary>
        public override bool isLocalPlayerController()
        {
            return true;
        }

        protected override void ApplyPlayerCameraConfig()
        {
        }
    }
}
