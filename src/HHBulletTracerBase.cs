/*
 * Maps the shared emitter state onto loop, paused, playing and stopped queries, and activates the
 * emitter on Start when auto-activation is set. isStopped is true only when the emitter is neither
 * paused nor activated.
 */
namespace Telnolor.HiddenHeart
{

    using UnityEngine ;
    using Telnolor.Engine.Effects;

    [ExecuteInEditMode]
    public class HHBulletTracerBase : NxEmitterBase {

        [SerializeField]
        protected bool bLoop ;

        protected bool bPaused ;

        public override bool loop {
            get {
                return bLoop ;
            }
            set {
                bLoop = value ;
            }
        }   

        public override bool isPaused {
            get {
                return bPaused ;
            }
        }

        public override bool isPlaying {
            get {
                return bActivated ;
            }
        }

        public override bool isStopped {
            get {
                return !bPaused && !bActivated ;
            }
        }

        private void Start() {
            
            if (bAutoActivate) {    
                ActivateSystem() ;
            }
        }

        /// <summary>
        /// The base version places nothing and reports success; derived tracers override it to set
        /// the line.
        /// </summary>
        public virtual bool ActivateSystem(Vector3 TracerStart, Vector3 TracerEnd) {
            return true ;
        }
    }
}
