using UnityEngine;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// An afterimage of a skeleton (a dash's trail): a still copy of the skeleton's mesh at the
	/// moment it is made, tinted, that waits fadeDelay seconds, then fades out at fadeSpeed (alpha
	/// per second) and reports OnSystemFinished, when the afterimage pool takes it back. Needs a
	/// MeshRenderer and a MeshFilter on its object.
	/// </summary>
	public class HHSkeletonAfterimageRenderer : MonoBehaviour
	{
		public delegate void AfterimageFinishedDelegate(HHSkeletonAfterimageRenderer thisAfterimageRenderer);

		/// <summary>Raised once when the afterimage has faded out.</summary>
		public event AfterimageFinishedDelegate OnSystemFinished;

		private MeshRenderer m_meshRenderer;
		private MeshFilter m_meshFilter;
		private Mesh m_mesh;
		private MaterialPropertyBlock m_block;
		private Color m_color = Color.white;
		private float m_fadeSpeed;
		private float m_fadeDelay;
		private bool m_bFading;

		/// <summary>The tint of the afterimage now (its alpha falls as it fades).</summary>
		public Color CurrentColor { get { return m_color; } }

		/// <summary>
		/// Takes the skeleton's current mesh and material, tints it and starts the wait and fade;
		/// onFinished is told when it has faded out (it is removed before a reuse by its listener).
		/// </summary>
		public void Initialize(SkeletonRenderer inSkeletonRenderer, Color32 inColor, float inFadeSpeed, float inFadeDelay, AfterimageFinishedDelegate onFinished)
		{
			if (m_meshRenderer == null)
				m_meshRenderer = GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
			if (m_meshFilter == null)
				m_meshFilter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
			if (m_mesh == null)
				m_mesh = new Mesh();

			// a still copy of what the skeleton shows now
			m_mesh.Clear();
			MeshFilter sourceFilter = inSkeletonRenderer != null ? inSkeletonRenderer.GetComponent<MeshFilter>() : null;
			Mesh source = sourceFilter != null ? sourceFilter.sharedMesh : null;
			if (source != null)
			{
				m_mesh.vertices = (Vector3[])source.vertices.Clone();
				m_mesh.uv = (Vector2[])source.uv.Clone();
				m_mesh.colors = (Color[])source.colors.Clone();
				m_mesh.triangles = (int[])source.triangles.Clone();
				m_mesh.RecalculateBounds();
			}
			m_meshFilter.sharedMesh = m_mesh;
			Renderer sourceRenderer = inSkeletonRenderer != null ? inSkeletonRenderer.GetComponent<Renderer>() : null;
			if (sourceRenderer != null)
				m_meshRenderer.sharedMaterials = sourceRenderer.sharedMaterials;

			m_color = inColor;
			m_fadeSpeed = inFadeSpeed;
			m_fadeDelay = inFadeDelay;
			m_bFading = true;
			m_meshRenderer.enabled = true;
			ApplyColor();

			if (onFinished != null)
			{
				OnSystemFinished -= onFinished;
				OnSystemFinished += onFinished;
			}
		}

		void Update()
		{
			if (!m_bFading)
				return;

			float deltaTime = Time.deltaTime;
			if (m_fadeDelay > 0f)
			{
				m_fadeDelay -= deltaTime;
				if (m_fadeDelay > 0f)
					return;
				deltaTime = -m_fadeDelay;	// what is left of this frame fades
				m_fadeDelay = 0f;
			}

			// A speed of 0 or less would never fade: such an afterimage ends at once.
			m_color.a = m_fadeSpeed > 0f ? m_color.a - m_fadeSpeed * deltaTime : 0f;
			if (m_color.a > 0f)
			{
				ApplyColor();
				return;
			}

			m_color.a = 0f;
			m_bFading = false;
			ApplyColor();
			m_meshRenderer.enabled = false;
			if (OnSystemFinished != null)
				OnSystemFinished(this);
		}

		private void ApplyColor()
		{
			if (m_block == null)
				m_block = new MaterialPropertyBlock();
			m_block.SetColor("_Color", m_color);
			m_meshRenderer.SetPropertyBlock(m_block);
		}
	}
}
