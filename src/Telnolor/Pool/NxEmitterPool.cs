using System;
using System.Collections.Generic;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Engine.Effects;
using UnityEngine;

namespace Telnolor.Pool
{
	/// <summary>
	/// Copies of the game's effects, by package name ("Effects.Common.Footstep_Dusts"). An effect is a
	/// prefab loaded through NxAssetLoader whose object holds an NxEmitterBase; a name with no such
	/// prefab gives no effect. GetEmitter hands out a copy (making the pool on first use, and growing
	/// it when all copies are out); ReleaseEmitter takes it back, stopped, reset and detached.
	/// OnParticleSystemFinished can be listened to an effect's finished event to give it back when it ends.
	/// </summary>
	public class NxEmitterPool : NxSingleton<NxEmitterPool>
	{
		/// <summary>How many copies a new pool makes ahead.</summary>
		public const int DefaultPoolSize = 2;

		readonly Dictionary<string, NxObjectPool<NxEmitterBase>> m_pools = new Dictionary<string, NxObjectPool<NxEmitterBase>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<NxEmitterBase, NxObjectPool<NxEmitterBase>> m_lent = new Dictionary<NxEmitterBase, NxObjectPool<NxEmitterBase>>();

		protected override void OnAwake()
		{
			IsReady = true;
		}

		/// <summary>The pool of an effect package, made now if need be; false when the package holds no effect.</summary>
		public bool GenerateEmitterPool(string packageName)
		{
			return GenerateEmitterPool(packageName, DefaultPoolSize);
		}

		public bool GenerateEmitterPool(string packageName, int poolSize)
		{
			return FindOrCreatePool(packageName, poolSize) != null;
		}

		NxObjectPool<NxEmitterBase> FindOrCreatePool(string packageName, int poolSize)
		{
			if (string.IsNullOrEmpty(packageName))
				return null;

			NxObjectPool<NxEmitterBase> pool;
			if (m_pools.TryGetValue(packageName, out pool) && pool.IsValidPool())
				return pool;

			NxAssetLoader loader = NxSingleton<NxAssetLoader>.instance;
			if (loader == null)
				return null;
			GameObject prefab = loader.asset<GameObject>(packageName);
			if (prefab == null)
			{
				loader.LoadAsset(packageName);
				prefab = loader.asset<GameObject>(packageName);
			}
			if (prefab == null || prefab.GetComponent<NxEmitterBase>() == null)
				return null;

			pool = new NxObjectPool<NxEmitterBase>(prefab, Mathf.Max(0, poolSize), true);
			m_pools[packageName] = pool;
			return pool;
		}

		/// <summary>A copy of the named effect, ready to be placed and activated; null when there is no such effect.</summary>
		public NxEmitterBase GetEmitter(string packageName)
		{
			NxObjectPool<NxEmitterBase> pool = FindOrCreatePool(packageName, DefaultPoolSize);
			if (pool == null)
				return null;

			NxEmitterBase emitter = pool.GetElement();
			if (emitter == null)
				return null;
			emitter.Reset();
			m_lent[emitter] = pool;
			return emitter;
		}

		/// <summary>
		/// Takes an effect back: its listeners are dropped, it is stopped, reset and detached. An effect
		/// that did not come from the pool is destroyed.
		/// </summary>
		public void ReleaseEmitter(NxEmitterBase emitter)
		{
			if (emitter == null)
				return;

			emitter.ClearSystemFinishedEvents();
			if (emitter.IsActive)
				emitter.DeactivateSystem();
			if (emitter.attachedOwner != null)
				emitter.Detach();
			emitter.Reset();
			emitter.SetOwner(null);

			NxObjectPool<NxEmitterBase> pool;
			if (m_lent.TryGetValue(emitter, out pool))
			{
				m_lent.Remove(emitter);
				pool.ReleaseElement(emitter, true);
			}
			else if (!IsPooled(emitter))
			{
				emitter.transform.parent = null;
				Destroy(emitter.gameObject);
			}
		}

		bool IsPooled(NxEmitterBase emitter)
		{
			// A copy that is parked already (released twice) is left alone.
			return !emitter.gameObject.activeSelf && (emitter.gameObject.hideFlags & HideFlags.HideInHierarchy) != 0;
		}

		/// <summary>A finished-event listener that gives the effect back to the pool when it ends.</summary>
		public static void OnParticleSystemFinished(NxEmitterBase emitter)
		{
			NxEmitterPool pool = instance;
			if (pool != null)
				pool.ReleaseEmitter(emitter);
			else if (emitter != null)
				Destroy(emitter.gameObject);
		}

		/// <summary>Destroys every pool and every copy, handed out or not (at the end of a level).</summary>
		public void Clear()
		{
			foreach (NxEmitterBase emitter in new List<NxEmitterBase>(m_lent.Keys))
				if (emitter != null)
					emitter.ClearSystemFinishedEvents();
			m_lent.Clear();
			foreach (NxObjectPool<NxEmitterBase> pool in m_pools.Values)
				pool.CleanUp();
			m_pools.Clear();
		}

		public override void Reset()
		{
			Clear();
		}
	}
}
