using System.Collections;
using UnityEngine;

namespace Telnolor.Engine.Effects
{
	/// <summary>
	/// An effect made of a Unity particle system (on the same object). Activating it restarts the
	/// particles; a non-looping one is watched until its particles are gone, and then it ends (raising
	/// the finished event, and destroying itself if bAutoDestroy). Shaders of effects loaded from
	/// packages are looked up again by name once, so that they bind to the player's own.
	/// </summary>
	public class NxParticleSystemEx : NxEmitterBase
	{
		const float AliveCheckInterval = 0.5f;

		protected bool bRecursive = true;
		protected bool bShaderReloaded;
		protected bool bPaused;
		protected bool bCheckIfAlive;

		ParticleSystem m_cachedParticleSystem;

		public ParticleSystem cachedParticleSystem
		{
			get
			{
				if (m_cachedParticleSystem == null)
					m_cachedParticleSystem = GetComponent<ParticleSystem>();
				return m_cachedParticleSystem;
			}
		}

		public override bool loop
		{
			get { return cachedParticleSystem != null ? cachedParticleSystem.loop : base.loop; }
			set
			{
				base.loop = value;
				if (cachedParticleSystem != null)
					cachedParticleSystem.loop = value;
			}
		}

		public override float duration
		{
			get { return cachedParticleSystem != null ? cachedParticleSystem.duration : base.duration; }
		}

		public override float playbackSpeed
		{
			get { return base.playbackSpeed; }
			set
			{
				base.playbackSpeed = value;
				if (cachedParticleSystem != null)
					cachedParticleSystem.playbackSpeed = value;
			}
		}

		public override bool isPaused { get { return bActivated && bPaused; } }
		public override bool isPlaying { get { return bActivated && !bPaused; } }
		public override bool isStopped { get { return !bActivated; } }

		/// <summary>
		/// Looks the shaders of the renderers of t (and, if bRecursive, of its children) up again by
		/// name, so that a material loaded from a package uses the player's shader of that name.
		/// </summary>
		protected void shaderReloaderRecursive(Transform t)
		{
			if (t == null)
				return;
			Renderer r = t.GetComponent<Renderer>();
			if (r != null)
			{
				Material[] materials = r.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					if (materials[i] == null || materials[i].shader == null)
						continue;
					Shader reloaded = Shader.Find(materials[i].shader.name);
					if (reloaded != null)
						materials[i].shader = reloaded;
				}
			}
			if (!bRecursive)
				return;
			for (int i = 0; i < t.childCount; i++)
				shaderReloaderRecursive(t.GetChild(i));
		}

		/// <summary>Marks the effect active or not; false when nothing changes or there is no particle system.</summary>
		protected bool SetActivate(bool bActivate)
		{
			if (bActivated == bActivate || cachedParticleSystem == null)
				return false;
			bActivated = bActivate;
			bPaused = false;
			return true;
		}

		/// <summary>
		/// Watches a playing non-looping effect: once its particles are gone (or it was deactivated),
		/// it has ended.
		/// </summary>
		protected IEnumerator CheckIfAlive()
		{
			bCheckIfAlive = true;
			while (bActivated)
			{
				yield return new WaitForSeconds(AliveCheckInterval);
				if (!bActivated)
					break;
				if (bPaused || cachedParticleSystem == null || cachedParticleSystem.IsAlive(true))
					continue;

				bActivated = false;
				bPaused = false;
				bCheckIfAlive = false;
				RaiseSystemFinishedEvent();
				if (bAutoDestroy)
				{
					transform.parent = null;
					Destroy(gameObject);
				}
				yield break;
			}
			bCheckIfAlive = false;
		}

		void Start()
		{
			if (bAutoActivate)
				ActivateSystem();
		}

		public override void ActivateSystem()
		{
			if (SetActivate(true))
			{
				cachedParticleSystem.Simulate(0f, true, true);
				cachedParticleSystem.Play(true);
				if (Application.isPlaying && !loop && !bCheckIfAlive)
					StartCoroutine(CheckIfAlive());
			}
		}

		public override void DeactivateSystem()
		{
			if (SetActivate(false))
			{
				cachedParticleSystem.Stop(true);
				cachedParticleSystem.Clear(true);
			}
		}

		public override void PauseSystem()
		{
			if (IsActive && cachedParticleSystem != null && !bPaused)
			{
				bPaused = true;
				cachedParticleSystem.Pause(true);
			}
		}

		public override void ResumeSystem()
		{
			if (IsActive && cachedParticleSystem != null && bPaused)
			{
				bPaused = false;
				cachedParticleSystem.Play(true);
			}
		}

		/// <summary>The particle system keeps its own time; the base only follows the owner's dilation.</summary>
		public override void OnUpdate(float deltaTime)
		{
			if (cachedParticleSystem != null && bActivated && !bPaused)
				cachedParticleSystem.playbackSpeed = ScaledDeltaTime(1f);
		}

		void Update()
		{
			OnUpdate(Time.deltaTime);
		}

		public override void Reset()
		{
			// The watch of a reused effect ends with it (a pooled effect is parked inactive, which
			// stops its coroutines, so the flag must not stay set).
			StopAllCoroutines();
			bCheckIfAlive = false;
			if (cachedParticleSystem != null)
			{
				cachedParticleSystem.Stop(true);
				cachedParticleSystem.Clear(true);
			}
			bPaused = false;
			base.Reset();
		}
	}
}
