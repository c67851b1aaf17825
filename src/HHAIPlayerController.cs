/*
 * Controls a coop player's pawn with AI. Whether the local machine controls it is decided by
 * asking HHNetworkPlayer about this controller's replication info, and it runs
 * HHAIPlayerControllerStateMachine. It always reports isMine as true. It turns on seeing friendly
 * pawns at wake-up.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
    using Telnolor.HiddenHeart.Networks;
    using Telnolor.Core;

    /// <summary>
    /// Coop player = New AI controller
    /// </summary>
    public class HHAIPlayerController : HHAIController
    {
        #region Constructors
        public HHAIPlayerController()
        {
        }
        #endregion
        
        #region Common Method
        public override bool bCotrolledByMe
        {
            get
            {
                return NxSingleton<HHNetworkPlayer>.instance.IsPlayer(this.myPRI);
            }
        }

        public override System.Type StateMachineBehaviourExClass
        {
            get
            {
                return typeof(HHAIPlayerControllerStateMachine);
            }
        }

        public override bool isMine
        {
            get
            {
                return true;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            this.bSeeFriendly = true;
        }

        /// <summary>
        /// Same-team pawns are dropped before reaching the base handler, and so is every pawn while
        /// no GameInfo exists.
        /// </summary>
        public override void SeePlayer(NxGamePawn Seen)
        {
            if (null == this.WorldInfo.GameInfo || this.WorldInfo.GameInfo.OnSameTeam(this, Seen))
                return;

            base.SeePlayer(Seen);
        }
        #endregion
    }
}
