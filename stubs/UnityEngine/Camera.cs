// Stand-in for Unity's UnityEngine.Camera: a camera's settings and its projection between the world,
// the viewport and the screen; it renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_all = new List<Camera>();

		public Camera() { s_all.Add(this); }

		public static Camera main
		{
			get
			{
				s_all.RemoveAll(c => c.m_destroyed);
				foreach (Camera c in s_all)
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				s_all.RemoveAll(c => c.m_destroyed);
				return s_all.FindAll(c => c.isActiveAndEnabled).ToArray();
			}
		}

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = Color.black;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }
		/// <summary>
		/// Always sized from Screen, even when targetTexture is set, unlike Unity, which then uses
		/// the texture's size; aspect and the frustum planes follow from this.
		/// </summary>
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

		public Matrix4x4 cameraToWorldMatrix { get { return transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)); } }
		public void CopyFrom(Camera other)
		{
			orthographic = other.orthographic; orthographicSize = other.orthographicSize; fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
			backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; rect = other.rect; targetTexture = other.targetTexture;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}
		/// <summary>
		/// Draws nothing, unlike Unity's Render, which renders the camera into its target at once.
		/// </summary>
		public void Render() { }
	}

	public static class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of a camera's view, facing inwards.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 eye = t.position, fwd = t.forward, right = t.right, up = t.up;
			float halfH = camera.orthographic ? camera.orthographicSize : (float)System.Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfW = halfH * camera.aspect;
			if (camera.orthographic)
				return new[]
				{
					new Plane(right, eye - right * halfW), new Plane(-right, eye + right * halfW),
					new Plane(up, eye - up * halfH), new Plane(-up, eye + up * halfH),
					new Plane(fwd, eye + fwd * camera.nearClipPlane), new Plane(-fwd, eye + fwd * camera.farClipPlane),
				};
			return new[]
			{
				new Plane(Vector3.Cross(up, fwd - right * halfW).normalized, eye), new Plane(Vector3.Cross(fwd + right * halfW, up).normalized, eye),
				new Plane(Vector3.Cross(fwd - up * halfH, right).normalized, eye), new Plane(Vector3.Cross(right, fwd + up * halfH).normalized, eye),
				new Plane(fwd, eye + fwd * camera.nearClipPlane), new Plane(-fwd, eye + fwd * camera.farClipPlane),
			};
		}
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (plane.GetDistanceToPoint(bounds.center) < -r) return false;
			}
			return true;
		}
	}
}
