/*
 * Draws a bullet tracer as a three-point world-space line from a start to an end point and fades
 * its colors over a fixed lifespan. ActivateSystem with two points places the line and restarts
 * the timer. Update advances the timer, scaled by CustomTimeDilation, and samples both gradients
 * at timer/lifeSpan. When the lifespan elapses, a looping tracer starts over; otherwise it raises
 * the finished event, clears its flags and, if auto-destroy is set, destroys its object. SetActive
 * gates every activation change.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Engine ;
    using UnityEngine ;
    using Telnolor.Engine.Effects ;

    [RequireComponent(typeof(LineRenderer))]
    [ExecuteInEditMode]
    public class HHBulletTracer : HHBulletTracerBase {

        [SerializeField]
        private LineRenderer bulletTracerRenderer ;

        [SerializeField]
        private Gradient StartColor  ;

        [SerializeField]
        private Gradient EndColor ;

        [RangeAttribute(0.016f, 100.0f)]
        [SerializeField]
        private float lifeSpan = 0.016f ;

        public override float duration {get {return lifeSpan;}}

        private float timer ;

        private void OnEnable() {
            if (bulletTracerRenderer == null) {
                // RequireComponent normally guarantees a LineRenderer on this object, so this
                // fills an unassigned field.
                bulletTracerRenderer = gameObject.GetComponent<LineRenderer>();
            }
            if (bulletTracerRenderer != null) {
                if (StartColor != null && EndColor != null) {
                    bulletTracerRenderer.SetColors(StartColor.Evaluate(0.0f), EndColor.Evaluate(0.0f));
                }

                bulletTracerRenderer.useWorldSpace = true ;
            }
        }

        private void Update() {

            // A tracer that is inactive, paused or without a renderer neither ages nor changes
            // color.
            if (!bActivated || bPaused || bulletTracerRenderer == null) {
                return ;
            }

            timer += Time.deltaTime * CustomTimeDilation ;

            if (StartColor != null && EndColor != null) {
                // With lifeSpan 0.5 and timer 0.25, both gradients are sampled at 0.5.
                bulletTracerRenderer.SetColors(StartColor.Evaluate(timer/lifeSpan), EndColor.Evaluate(timer/lifeSpan));
            }

            if (timer >= lifeSpan) {

                // The timer resets to zero rather than subtracting lifeSpan, so the last frame's
                // overshoot is dropped.
                timer = 0.0f ;
                if (!bLoop) {
                    RaiseSystemFinishedEvent() ;
                    bActivated = false ;
                    bPaused = false ;
                    if (bAutoDestroy) {
                        // Detaching first takes the tracer out of its parent's hierarchy at once,
                        // since Destroy takes effect later in the frame.
                        transform.parent = null ;
                        Destroy(this.gameObject) ;
                    }
                }   
            }

        }

        public override bool ActivateSystem(Vector3 TracerStart, Vector3 TracerEnd) {

            if (SetActive(true)) {

                timer = 0.0f ;

                // The renderer must have at least three positions; the middle vertex sits at the
                // midpoint of the segment.
                bulletTracerRenderer.SetPosition(0, TracerStart);
                bulletTracerRenderer.SetPosition(1, (TracerEnd + TracerStart) * 0.5f);
                bulletTracerRenderer.SetPosition(2, TracerEnd);
                if (StartColor != null && EndColor != null) {
                    bulletTracerRenderer.SetColors(StartColor.Evaluate(0.0f), EndColor.Evaluate(0.0f));
                }

                return true ;
            }

            return false;
        }

        /// <summary>
        /// This overload leaves the line positions and colors as they were.
        /// </summary>
        public override void ActivateSystem() {

            if (SetActive(true)) {

            }
        }

        public override void DeactivateSystem() {

            // The finished event is raised only when the tracer was actually active.
            if (SetActive(false)) {
                RaiseSystemFinishedEvent() ;
            }
        }

        /// <summary>
        /// Returns false when the requested state already holds or no renderer exists, so callers
        /// skip their setup; a second activation while running does not restart the timer.
        /// </summary>
        private bool SetActive(bool bActive) {

            if (bActivated == bActive) {
                return false ;
            }
            
            if (bulletTracerRenderer == null) {
                return false ;
            }

            bActivated = bActive ;

            return true ;
        }

        /// <summary>
        /// Line positions and colors are left untouched.
        /// </summary>
        public override void Reset() {
            startSizeMultiplier = 1.0f ;
            bActivated = false ;
            bPaused = false ;
            CustomTimeDilation = 1.0f ;
            timer = 0.0f ;
        }
    }
}
