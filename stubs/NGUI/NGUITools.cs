// Stand-in for NGUI's NGUITools: the helpers that src calls (AddChild, PlaySound, screenSize) and the parent search the other stand-ins use.
using UnityEngine;

public static class NGUITools
{
	static AudioSource s_audioSource;

	/// <summary>Screen size in pixels.</summary>
	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>A new empty child of parent, on the parent's layer.</summary>
	public static GameObject AddChild(this GameObject parent)
	{
		var go = new GameObject();
		if (parent != null) Attach(go, parent);
		return go;
	}

	/// <summary>A copy of prefab (made as Instantiate makes it, so it wakes before it is moved) placed under parent at its origin, unrotated, unscaled, on the parent's layer.</summary>
	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) Attach(go, parent);
		return go;
	}

	static void Attach(GameObject go, GameObject parent)
	{
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>Plays the clip once at this volume on one shared audio source (on the main camera, else on a sound object kept across scenes); null when nothing is heard.</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		if (clip == null || volume <= 0.01f) return null;
		if (s_audioSource == null)
		{
			Camera cam = Camera.main;
			GameObject host = cam != null ? cam.gameObject : null;
			if (host == null)
			{
				host = new GameObject("NGUI Sound");
				Object.DontDestroyOnLoad(host);
			}
			s_audioSource = host.GetComponent<AudioSource>();
			if (s_audioSource == null) s_audioSource = host.AddComponent<AudioSource>();
		}
		s_audioSource.PlayOneShot(clip, volume);
		return s_audioSource;
	}

	/// <summary>The nearest T on go or above it (inactive objects included).</summary>
	internal static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// Whether a click can reach go: it must be active, and if it has colliders one of them must be enabled (the UI camera's
	/// ray hits only enabled colliders; an object without any is taken as hit).
	/// </summary>
	internal static bool IsClickable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider[] colliders = go.GetComponents<Collider>();
		Collider2D[] colliders2D = go.GetComponents<Collider2D>();
		if (colliders.Length == 0 && colliders2D.Length == 0) return true;
		foreach (Collider c in colliders) if (c.enabled) return true;
		foreach (Collider2D c in colliders2D) if (c.enabled) return true;
		return false;
	}
}
