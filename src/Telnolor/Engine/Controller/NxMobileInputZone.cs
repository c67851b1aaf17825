using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A named area of the screen that takes touches (a button, a stick, a pad), in viewport units
	/// (0..1, the whole screen by default). While its group is active, the player input tells it
	/// each frame whether a touch began, stays or ended in it, where, and for how long.
	/// </summary>
	public class NxMobileInputZone
	{
		public enum EZoneState
		{
			ZoneState_Inactive,
			ZoneState_Idle,
			ZoneState_Pressed,
			ZoneState_Held,
			ZoneState_Released,
		}

		public string ZoneName = string.Empty;
		/// <summary>The area, in viewport units.</summary>
		public Rect Bounds = new Rect(0f, 0f, 1f, 1f);
		public EZoneState State = EZoneState.ZoneState_Inactive;
		/// <summary>Where (viewport units) the touch began and where it is now.</summary>
		public Vector2 InitialLocation;
		public Vector2 CurrentLocation;
		/// <summary>How long the touch has been held.</summary>
		public float TimeHeld;

		public NxMobileInputZone()
		{
		}

		public NxMobileInputZone(string zoneName)
		{
			ZoneName = zoneName ?? string.Empty;
		}

		public bool bActive
		{
			get { return State != EZoneState.ZoneState_Inactive; }
		}

		public bool Contains(Vector2 viewportLocation)
		{
			return Bounds.Contains(viewportLocation);
		}

		/// <summary>The zone takes touches (idle) or not (inactive).</summary>
		public void SetActive(bool bNewActive)
		{
			State = bNewActive ? EZoneState.ZoneState_Idle : EZoneState.ZoneState_Inactive;
			TimeHeld = 0f;
		}

		/// <summary>This frame's touch: bDown (it is held), bInside (it began here), at viewportLocation.</summary>
		public void UpdateTouch(bool bDown, bool bInside, Vector2 viewportLocation, float DeltaTime)
		{
			if (!bActive)
				return;
			bool bTouching = State == EZoneState.ZoneState_Pressed || State == EZoneState.ZoneState_Held;
			if (bDown && (bTouching || bInside))
			{
				if (!bTouching)
				{
					State = EZoneState.ZoneState_Pressed;
					InitialLocation = viewportLocation;
					TimeHeld = 0f;
				}
				else
				{
					State = EZoneState.ZoneState_Held;
					TimeHeld += DeltaTime;
				}
				CurrentLocation = viewportLocation;
			}
			else if (bTouching)
			{
				State = EZoneState.ZoneState_Released;
				CurrentLocation = viewportLocation;
			}
			else if (State == EZoneState.ZoneState_Released)
			{
				State = EZoneState.ZoneState_Idle;
				TimeHeld = 0f;
			}
		}

		/// <summary>Back to idle (active) with no touch.</summary>
		public void ResetZone()
		{
			if (bActive)
				State = EZoneState.ZoneState_Idle;
			TimeHeld = 0f;
			InitialLocation = CurrentLocation = Vector2.zero;
		}
	}
}
