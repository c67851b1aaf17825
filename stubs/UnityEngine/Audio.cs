// Stand-in for Unity's audio and particles: clips, sources and particle systems that keep their settings and play nothing.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		/// <summary>
		/// length is never set, so it always reads 0, unlike Unity, where it gives the clip's
		/// duration in seconds.
		/// </summary>
		public float length { get; }
		public bool isReadyToPlay { get { return true; } }
	}

	// Particles: a system that keeps whether it plays and how far it has played (duration, speed,
	// looping); nothing is emitted or drawn.
	public class ParticleSystem : Component
	{
		float m_startTime;
		float m_simulated;
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public bool loop { get; set; } = true;
		public float duration { get; } = 5f;
		public float playbackSpeed { get; set; } = 1f;
		public float startRotation { get; set; }
		public float time { get { return isPlaying ? m_simulated + (Time.time - m_startTime) * playbackSpeed : m_simulated; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			if (!isPlaying) { m_startTime = Time.time; if (!isPaused) m_simulated = 0f; }
			isPlaying = true;
			isPaused = false;
			if (withChildren) foreach (ParticleSystem child in Children()) child.Play(false);
		}
		public void Stop(bool withChildren)
		{
			isPlaying = isPaused = false;
			m_simulated = 0f;
			if (withChildren) foreach (ParticleSystem child in Children()) child.Stop(false);
		}
		public void Pause(bool withChildren)
		{
			if (isPlaying) m_simulated = time;
			isPlaying = false;
			isPaused = true;
			if (withChildren) foreach (ParticleSystem child in Children()) child.Pause(false);
		}
		public void Clear(bool withChildren) { }
		/// <summary>
		/// Unity pauses the system after Simulate, but this stub leaves isPlaying and isPaused as
		/// they were, so a playing system keeps advancing from the new start time.
		/// </summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart) m_simulated = 0f;
			m_simulated += t;
			m_startTime = Time.time;
			if (withChildren) foreach (ParticleSystem child in Children()) child.Simulate(t, false, restart);
		}
		public bool IsAlive(bool withChildren)
		{
			bool alive = (isPlaying || isPaused) && (loop || time < duration);
			if (!alive && withChildren) foreach (ParticleSystem child in Children()) if (child.IsAlive(false)) return true;
			return alive;
		}
		System.Collections.Generic.IEnumerable<ParticleSystem> Children()
		{
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
				if (ps != this) yield return ps;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioRolloffMode rolloffMode { get; set; }
		public float maxDistance { get; set; } = 500f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
