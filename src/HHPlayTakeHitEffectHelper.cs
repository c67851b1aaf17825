/*
 * Runs queued take-hit effect coroutines through a single hidden singleton that owns an
 * NxCoroutinePool created with room for 200. Jobs come in through AddJob. Reset cancels pending
 * work but keeps the pool, while application quit stops everything and drops the pool.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Engine;
using Telnolor.Helper;


namespace Telnolor.HiddenHeart
{
    public sealed class HHPlayTakeHitEffectHelper : NxSingleton<HHPlayTakeHitEffectHelper>
    {
        private const int PoolSize = 200;

        [SerializeField]
        private NxCoroutinePool CoroutinePools;

        protected override void OnAwake()
        {
            CoroutinePools = new NxCoroutinePool(this, PoolSize);
            // The helper object is kept out of the hierarchy view.
            gameObject.hideFlags = HideFlags.HideInHierarchy;
        }

        protected override void OnApplicationQuit()
        {
            if (CoroutinePools != null)
            {
                CoroutinePools.StopAllCoroutine();
                // After this, AddJob silently ignores new jobs because the pool is null.
                CoroutinePools = null;
            }

            base.OnApplicationQuit();
        }

        public override void Reset()
        {
            if (CoroutinePools != null)
            {
                CoroutinePools.CancelAllCoroutine();
            }
        }

        public void AddJob(IEnumerator PlayTakeHitEffect)
        {
            // Null jobs are dropped as well.
            if (CoroutinePools != null && PlayTakeHitEffect != null)
            {
                CoroutinePools.AddJob(PlayTakeHitEffect);
            }
        }
    }
}
