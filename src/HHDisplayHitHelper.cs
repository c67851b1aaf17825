/*
 * Shows floating hit text built from pooled sprite renderers. DisplayHit picks the sprites: one
 * for an evade, one for zero damage that is not a recovery, and otherwise one per decimal digit of
 * Damage, plus a crit mark for critical types. It parents them under trDamageRoot or this
 * transform, places this transform at the hit point and starts one of three coroutines. The
 * coroutine goes to the HHPlayTakeHitEffectHelper singleton when one exists and runs on this
 * component otherwise. Each coroutine animates, then returns every renderer in
 * attachedSpriteRenderer to the pool, clears that shared list and calls onFinish with this helper.
 */
using System;
using System.Collections;
using Telnolor.Core;
using Telnolor.HiddenHeart.HUD;
using Telnolor.Pool;
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
    public class HHDisplayHitHelper : MonoBehaviour
    {
        /// <summary>
        /// Added to the velocity once per frame in the DisplayHit coroutine, without scaling by
        /// frame time.
        /// </summary>
        private readonly Vector3 Gravity = new Vector3(0f, -0.1f, 0f);
    
        /// <summary>
        /// Lengths in seconds of the three animations. durationEvent and durationHit also cap the
        /// random upward speed added at launch.
        /// </summary>
        private const float durationEvent = 0.75f;

        private const float durationHit = 0.75f;

        private const float durationCriticalHit = 0.75f;

        /// <summary>
        /// Parent of the digit, evade and miss sprites. Its local scale is what DisplayEvent and
        /// DisplayCriticalHit animate, and each DisplayHit zeroes its local position.
        /// </summary>
        [SerializeField]
        private Transform trDamageRoot;

        /// <summary>
        /// Renderers taken from the pool for the current display, in the order they were taken. The
        /// finishing coroutine walks the list through Next, returns each Node to the pool and then
        /// sets the field to null.
        /// </summary>
        private NxLinkedList < SpriteRenderer > attachedSpriteRenderer;
        
        private Transform _cachedTransform;


        /// <summary>
        /// Reads transform on first access and returns the cached value after that.
        /// </summary>
        public Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        /// <summary>
        /// Sampled with normalized time running from 0 to about 1. DisplayCriticalHit uses the
        /// value as is, DisplayEvent subtracts 0.1, and both write it to x and y of trDamageRoot.
        /// </summary>
        [SerializeField]
        private AnimationCurve CriticalHitScale;

        /// <summary>
        /// onFinish is called after the sprites go back to the pool. It is called at once when the
        /// guard below fails or when no renderer is available for the evade, miss or crit mark
        /// sprite. HitLocation is a world position that is raised before use, and Momentum only
        /// steers the flight of a non-critical number.
        /// </summary>
        public void DisplayHit(NxObjectPool < SpriteRenderer > SpriteRendererPools, 
            HHSpriteAssets DamageSpriteCollections, 
            Action < HHDisplayHitHelper > onFinish,
            Vector3 HitLocation, int Damage, string damageType,
            Vector3 Momentum, 
            HUDDamageType.EHUDDamageType HUDDmgType,
            bool bDamageAbsorbRateWhenDuringSkill
            )
        {
            // Any missing input ends the call here but still notifies the caller through onFinish.
            // The sprite collection must hold at least 12 entries to pass.
            if (SpriteRendererPools == null || DamageSpriteCollections == null || DamageSpriteCollections.SpriteCollection == null || DamageSpriteCollections.SpriteCollection.Length < 12 || trDamageRoot == null || cachedTransform == null)
            {
                if (onFinish != null)
                {
                    onFinish(this);
                }
                return;
            }
            // Stays white for evade, miss and any hit type the switch below does not list.
            Color SpriteColor = Color.white;// default (normal color)
            
            // Undoes the 0.9 scale that a previous non-critical display on this helper would
            // otherwise leave behind.
            cachedTransform.localScale = Vector3.one;
            trDamageRoot.localPosition = Vector3.zero;
            // Every display starts 0.15 above the hit point. Critical types add another 0.15, so a
            // crit sits 0.3 above it.
            HitLocation.y += 0.15f;
            Vector3 relativeLocation = Vector3.zero;
            
            // An evade shows the single sprite at index 10 at the root's origin and animates it
            // with DisplayEvent.
            if (HUDDmgType == HUDDamageType.EHUDDamageType.Evade)
            {
                SpriteRenderer renderValue = SpriteRendererPools.GetElement();
                if (renderValue != null)
                {
                    renderValue.sprite = DamageSpriteCollections.SpriteCollection[10];
                    renderValue.color = SpriteColor;
                    renderValue.transform.parent = trDamageRoot;
                    renderValue.transform.localPosition = relativeLocation;
                    renderValue.sortingLayerName = "UI";
                    attachedSpriteRenderer = attachedSpriteRenderer.Add(renderValue);
                    cachedTransform.position = HitLocation;

                    // When the singleton exists, the coroutine is handed to it through AddJob
                    // instead of being started on this component.
                    if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                    {
                        NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(DisplayEvent(SpriteRendererPools, onFinish));
                    }
                    else
                    {
                        StartCoroutine(DisplayEvent(SpriteRendererPools, onFinish));
                    }
                }
                else if (onFinish != null)
                {
                    onFinish(this);
                }
            }
            else if (Damage == 0 && HUDDmgType != HUDDamageType.EHUDDamageType.Recovery)
            { // miss case
 
                SpriteRenderer renderValue = SpriteRendererPools.GetElement();
                if (renderValue != null)
                {
                    renderValue.sprite = DamageSpriteCollections.SpriteCollection[11];
                    renderValue.color = SpriteColor;
                    renderValue.transform.parent = trDamageRoot;
                    renderValue.transform.localPosition = relativeLocation;
                    renderValue.sortingLayerName = "UI";
                    attachedSpriteRenderer = attachedSpriteRenderer.Add(renderValue);
                    cachedTransform.position = HitLocation;

                    if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                    {
                        NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(DisplayEvent(SpriteRendererPools, onFinish));
                    }
                    else
                    {
                        StartCoroutine(DisplayEvent(SpriteRendererPools, onFinish));
                    }
                }
                else if (onFinish != null)
                {
                    onFinish(this);
                }
            }
            else
            {
                // idx counts the digits and sets each digit's offset. effectColor tints only the
                // crit mark: it stays red unless a whipped critical type sets it to black.
                int idx = 0;
                Color effectColor = Color.red;
                bool bCritical = false;
                // The absorb flag picks the second color of each pair.
                switch (HUDDmgType)
                {
                    case HUDDamageType.EHUDDamageType.Normal:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.SilverLinearColor : Color.white;
                        break;

                    case HUDDamageType.EHUDDamageType.Critical:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.SilverLinearColor : Color.white;
				
                        bCritical = true;
                        HitLocation.y += 0.15f;
				
                        break;

                    case HUDDamageType.EHUDDamageType.Skill:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.BananaColor : HHTeamHUD.GoldColor;
				
                        break;

                    case HUDDamageType.EHUDDamageType.SkillCritical:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.BananaColor : HHTeamHUD.GoldColor;
                        bCritical = true;
                        HitLocation.y += 0.15f;
				
                        break;

                    case HUDDamageType.EHUDDamageType.WhippedNormal:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? Color.red : HHTeamHUD.RedLinearColor;
				
                        break;

                    case HUDDamageType.EHUDDamageType.WhippedCritical:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? Color.red : HHTeamHUD.RedLinearColor;
                        effectColor = Color.black;
                        bCritical = true;
                        HitLocation.y += 0.15f;
				
                        break;

                    case HUDDamageType.EHUDDamageType.WhippedSkill:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.RoseColor : HHTeamHUD.WineColor;
				
                        break;

                    case HUDDamageType.EHUDDamageType.WhippedSkillCritical:
                        SpriteColor = bDamageAbsorbRateWhenDuringSkill ? HHTeamHUD.RoseColor : HHTeamHUD.WineColor;
                        effectColor = Color.black;
                        bCritical = true;
                        HitLocation.y += 0.15f;
				
                        break;

                    case HUDDamageType.EHUDDamageType.Recovery:
                        SpriteColor = Color.green;
				
                        break;
                }
			
                // A do-while loop, so a Recovery of 0 still draws one digit. Digits come out least
                // significant first, each 0.3 further left; for example, Damage 305 puts 5 at x 0,
                // 0 at x -0.3 and 3 at x -0.6, and leaves idx at 3.
                do
                {
                    SpriteRenderer renderValue = SpriteRendererPools.GetElement();
                    // When the pool returns null this digit is skipped, but idx still advances
                    // below, so the other digits keep their places around a gap.
                    if (renderValue != null)
                    {
                        renderValue.sprite = DamageSpriteCollections.SpriteCollection[Damage % 10];
                        renderValue.color = SpriteColor;
                        renderValue.transform.parent = trDamageRoot;
                        relativeLocation.x = -0.3f * idx;
                        renderValue.transform.localPosition = relativeLocation;
                        renderValue.sortingLayerName = "UI";
                        renderValue.sortingOrder = 0;
                        attachedSpriteRenderer = attachedSpriteRenderer.Add(renderValue);
                    }
                    
                    idx ++;
                    Damage /= 10;
                } while (Damage > 0);

                // Moves the root right by half the digit spacing for each digit. For 305, an idx
                // of 3 shifts it 0.45 to the right.
                HitLocation.x += 0.15f * idx;
                cachedTransform.position = HitLocation;
			
                if (bCritical)
                {
                    // The crit mark is parented to this transform rather than trDamageRoot, so the
                    // scaling in DisplayCriticalHit leaves its doubled size alone. For three
                    // digits it sits at x -0.3, y 0.2, and sortingOrder -1 draws it behind the
                    // order-0 digits in the same layer.
                    const int critMarkIdx = 12;
                    SpriteRenderer renderValue = SpriteRendererPools.GetElement();
                    if (renderValue != null)
                    {
                        renderValue.sprite = DamageSpriteCollections.SpriteCollection[critMarkIdx];
                        renderValue.color = effectColor;
                        renderValue.transform.parent = cachedTransform;
                        relativeLocation.x = -0.1f * idx;
                        relativeLocation.y = 0.2f;
                        renderValue.transform.localPosition = relativeLocation;
                        renderValue.transform.localScale = Vector3.one * 2f;
                        renderValue.sortingLayerName = "UI";
                        renderValue.sortingOrder = -1;
                        attachedSpriteRenderer = attachedSpriteRenderer.Add(renderValue);

                        if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                        {
                            NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(DisplayCriticalHit(SpriteRendererPools, onFinish));
                        }
                        else
                        {
                            StartCoroutine(DisplayCriticalHit(SpriteRendererPools, onFinish));
                        }
                    }
                    else // error!! there is no crit mark
                    {
                        // display hit
                        NxLinkedList < SpriteRenderer > trNode = attachedSpriteRenderer;
                        // Without a crit mark, the digits already taken are returned to the pool
                        // at once and the caller is notified, so no animation plays.
                        while (SpriteRendererPools != null && trNode != null)
                        {
                            if (trNode.Node != null)
                            {
                                trNode.Node.transform.localPosition = Vector3.zero;
                                trNode.Node.transform.parent = null; // clear parent
                                SpriteRendererPools.ReleaseElement(trNode.Node);
                            }
                            trNode = trNode.Next;
                        }
                        attachedSpriteRenderer = null;
                        if (onFinish != null)
                        {
                            onFinish(this);
                        }
                        trDamageRoot.localScale = Vector3.one;
                    }
                }
                else
                { // not critical
                    // Non-critical numbers are drawn at 0.9 scale; the reset at the top of
                    // DisplayHit restores 1 for the next display.
                    cachedTransform.localScale = Vector3.one * 0.9f;

                    if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                    {
                        NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(DisplayHit(SpriteRendererPools, onFinish, Momentum));
                    }
                    else
                    {
                        StartCoroutine(DisplayHit(SpriteRendererPools, onFinish, Momentum));
                    }
                }
            }
        }

        /// <summary>
        /// Rises for about durationEvent seconds while scaling trDamageRoot from the curve minus
        /// 0.1, then releases the sprites.
        /// </summary>
        private IEnumerator DisplayEvent(NxObjectPool < SpriteRenderer > SpriteRendererPools, Action < HHDisplayHitHelper > onFinish)
        {
            Vector3 localScale = Vector3.one;
            Vector3 Location = cachedTransform.position;
            Vector3 Velocity = Vector3.up;

            // Upward speed ends up between 1 and 1.75 units per second.
            Velocity.y += UnityEngine.Random.Range(0f, durationEvent);

            for (float currentTime = 0f; currentTime <= durationEvent; )
            {
                localScale.x = CriticalHitScale.Evaluate(currentTime / durationEvent) - 0.1f;
                localScale.y = localScale.x;
                trDamageRoot.localScale = localScale;

                // lastTime is taken just before the yield, so deltaTime is the length of the frame
                // that passed.
                float lastTime = Time.time;
                yield return null;

                float deltaTime = Time.time - lastTime;
                Location += Velocity * deltaTime;

                if (!isActiveAndEnabled || cachedTransform == null)
                {
                    yield break;
                }
                cachedTransform.position = Location;

                currentTime += deltaTime;
                lastTime = Time.time;
            }
		
            // display hit
            NxLinkedList < SpriteRenderer > trNode = attachedSpriteRenderer;
            // Each renderer is moved back to its local origin and unparented before
            // ReleaseElement, so it does not stay attached under this helper. The list is then
            // dropped, and trDamageRoot's scale is restored for the next display.
            while (SpriteRendererPools != null && trNode != null)
            {
                if (trNode.Node != null)
                {
                    trNode.Node.transform.localPosition = Vector3.zero;
                    trNode.Node.transform.parent = null; // clear parent
                    SpriteRendererPools.ReleaseElement(trNode.Node);
                }
                trNode = trNode.Next;
            }
            attachedSpriteRenderer = null;
            if (onFinish != null)
            {
                onFinish(this);
            }
            trDamageRoot.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Launches the number along Momentum's direction and upward, pulls it down with Gravity,
        /// and ends when Time.time passes durationHit after the start.
        /// </summary>
        private IEnumerator DisplayHit(NxObjectPool < SpriteRenderer > SpriteRendererPools, Action < HHDisplayHitHelper > onFinish, Vector3 Momentum)
        {
            Vector3 Location = cachedTransform.position;

            // Normalize keeps only the direction, so the strength of the impact does not change
            // speed; Unity's Normalize turns a near-zero vector into zero, which gives a straight
            // upward launch. For example, Momentum (3,0,0) becomes (1,0,0) and velocity
            // (2.25,2.25,0), plus 0 to 0.75 on y.
            Momentum.Normalize();
            Vector3 Velocity = (Momentum + Vector3.up) * 2.25f;
            Velocity.y += UnityEngine.Random.Range(0f, durationHit);
            float lastTime = Time.time;
            float endTime = Time.time + durationHit;

            while (endTime > Time.time)
            {
                yield return null;

                float deltaTime = Time.time - lastTime;
                // Frames with no elapsed time are skipped, which keeps the division by deltaTime
                // below away from zero.
                if (deltaTime <= 0f)
                {
                    continue;
                }

                lastTime = Time.time;

                Vector3 OldLocation = Location;
                Velocity += Gravity;
                Location += Velocity * deltaTime;
                if (!isActiveAndEnabled || cachedTransform == null)
                {
                    yield break;
                }
                cachedTransform.position = Location;
                // Velocity is rebuilt from the displacement just applied, and any NaN component is
                // zeroed before the next frame.
                Velocity = (Location - OldLocation) / deltaTime;
                if (float.IsNaN(Velocity.x)) Velocity.x = 0;
                if (float.IsNaN(Velocity.y)) Velocity.y = 0;
                if (float.IsNaN(Velocity.z)) Velocity.z = 0;
            }

            // display hit
            NxLinkedList < SpriteRenderer > trNode = attachedSpriteRenderer;
            while (SpriteRendererPools != null && trNode != null)
            {
                if (trNode.Node != null)
                {
                    trNode.Node.transform.localPosition = Vector3.zero;
                    trNode.Node.transform.parent = null; // clear parent
                    SpriteRendererPools.ReleaseElement(trNode.Node);
                }
                trNode = trNode.Next;
            }
            attachedSpriteRenderer = null; // whether attachedSpriteRenderer empty or not.
            if (onFinish != null)
            {
                onFinish(this);
            }
        }
        
        /// <summary>
        /// Pulses trDamageRoot's x and y scale along the curve for durationCriticalHit seconds
        /// without moving it, then releases the sprites.
        /// </summary>
        private IEnumerator DisplayCriticalHit(NxObjectPool < SpriteRenderer > SpriteRendererPools, Action < HHDisplayHitHelper > onFinish)
        {
            Vector3 localScale = Vector3.one;
		
            float lastTime = Time.time;
            for (float currentTime = 0f; currentTime <= durationCriticalHit; )
            {
                localScale.x = CriticalHitScale.Evaluate(currentTime / durationCriticalHit);
                localScale.y = localScale.x;
                trDamageRoot.localScale = localScale;
			
                yield return null;
                float deltaTime = Time.time - lastTime;
                lastTime = Time.time;
			
                currentTime += deltaTime;
            }
		
            // display hit
            NxLinkedList < SpriteRenderer > trNode = attachedSpriteRenderer;
            while (SpriteRendererPools != null && trNode != null)
            {
                if (trNode.Node != null)
                {
                    trNode.Node.transform.localPosition = Vector3.zero;
                    // The crit mark was scaled to 2, so scale is reset here as well before the
                    // renderer returns to the pool.
                    trNode.Node.transform.localScale = Vector3.one;
                    trNode.Node.transform.parent = null; // clear parent
                    SpriteRendererPools.ReleaseElement(trNode.Node);
                }
                trNode = trNode.Next;
            }
            attachedSpriteRenderer = null;
            if (onFinish != null)
            {
                onFinish(this);
            }
            trDamageRoot.localScale = Vector3.one;
        }
    }
}
