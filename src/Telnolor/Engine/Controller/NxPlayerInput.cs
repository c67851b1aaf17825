using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A player's raw input, read for its controller once a game frame: Tick(DeltaTime) reads the
	/// pointer (a touch or the mouse) — pressed this frame, held, released — in screen, viewport
	/// and world units (through CurCamera, which follows the view target); PlayerInput(DeltaTime)
	/// turns it into how long it is held and how far it was dragged; Tick(-1) at the end of the frame
	/// clears what lasts one frame only.
	/// </summary>
	public class NxPlayerInput : MonoBehaviour
	{
		/// <summary>The controller the input is for, and the camera the player looks through.</summary>
		public NxPlayerController Controller;
		public Camera CurCamera;

		/// <summary>The transform the view follows.</summary>
		public Transform ViewTarget { get; private set; }

		public bool bPointerDown { get; private set; }
		public bool bPointerHeld { get; private set; }
		public bool bPointerUp { get; private set; }
		/// <summary>Where the pointer is: on the screen (pixels), in viewport units (0..1) and in the world.</summary>
		public Vector2 PointerScreenLocation { get; private set; }
		public Vector2 PointerViewportLocation { get; private set; }
		public Vector3 PointerWorldLocation { get; private set; }
		/// <summary>Where the press began (world), how long it is held, and the drag since it began (world).</summary>
		public Vector3 PressedWorldLocation { get; private set; }
		public float PressedTime { get; private set; }
		public Vector3 aDrag { get; private set; }

		public virtual void SetViewTarget(Transform newViewTarget)
		{
			ViewTarget = newViewTarget;
		}

		/// <summary>Reads the input of this frame; a negative DeltaTime ends the frame.</summary>
		public virtual void Tick(float DeltaTime)
		{
			if (DeltaTime < 0f)
			{
				bPointerDown = false;
				bPointerUp = false;
				return;
			}
			bPointerDown = Input.GetMouseButtonDown(0);
			bPointerUp = Input.GetMouseButtonUp(0);
			bPointerHeld = Input.GetMouseButton(0);
			Vector3 mouse = Input.mousePosition;
			PointerScreenLocation = new Vector2(mouse.x, mouse.y);
			PointerViewportLocation = new Vector2(Screen.width > 0 ? mouse.x / Screen.width : 0f, Screen.height > 0 ? mouse.y / Screen.height : 0f);
			PointerWorldLocation = ViewportToWorld(PointerViewportLocation);
			if (bPointerDown)
				PressedWorldLocation = PointerWorldLocation;
		}

		/// <summary>Turns this frame's input into the hold time and the drag.</summary>
		public virtual void PlayerInput(float DeltaTime)
		{
			if (bPointerDown)
			{
				PressedTime = 0f;
				aDrag = Vector3.zero;
			}
			else if (bPointerHeld)
			{
				PressedTime += DeltaTime;
				aDrag = PointerWorldLocation - PressedWorldLocation;
			}
		}

		/// <summary>The world point under a viewport point, on the plane of the view target (orthographic view).</summary>
		public Vector3 ViewportToWorld(Vector2 viewport)
		{
			Camera camera = CurCamera != null ? CurCamera : Camera.main;
			if (camera == null)
				return new Vector3(viewport.x, viewport.y, 0f);
			Vector3 center = camera.transform.position;
			float halfHeight = camera.orthographic ? camera.orthographicSize : 1f;
			float halfWidth = halfHeight * camera.aspect;
			float z = ViewTarget != null ? ViewTarget.position.z : 0f;
			return new Vector3(center.x + (viewport.x * 2f - 1f) * halfWidth, center.y + (viewport.y * 2f - 1f) * halfHeight, z);
		}
	}
}
