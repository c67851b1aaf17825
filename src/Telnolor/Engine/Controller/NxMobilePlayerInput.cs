using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// Touch input of a phone: named touch zones (NxMobileInputZone) gathered in named groups; one
	/// group is active at a time (ActivateInputGroup) and only its zones take touches. Each game
	/// frame the pointer is handed to the active zones.
	/// </summary>
	public class NxMobilePlayerInput : NxPlayerInput
	{
		/// <summary>A named set of zones that are active together.</summary>
		public class MobileInputGroup
		{
			public string GroupName;
			public List<NxMobileInputZone> AssociatedZones = new List<NxMobileInputZone>();
		}

		public List<MobileInputGroup> MobileInputGroups = new List<MobileInputGroup>();
		/// <summary>Every zone the input knows of.</summary>
		public List<NxMobileInputZone> MobileInputZones = new List<NxMobileInputZone>();
		public MobileInputGroup CurrentMobileGroup { get; private set; }

		public bool MobileInputGroupsContains(string GroupName)
		{
			return FindInputGroup(GroupName) != null;
		}

		public MobileInputGroup FindInputGroup(string GroupName)
		{
			for (int i = 0; i < MobileInputGroups.Count; ++i)
			{
				if (MobileInputGroups[i] != null && MobileInputGroups[i].GroupName == GroupName)
					return MobileInputGroups[i];
			}
			return null;
		}

		public NxMobileInputZone FindZone(string ZoneName)
		{
			for (int i = 0; i < MobileInputZones.Count; ++i)
			{
				if (MobileInputZones[i] != null && MobileInputZones[i].ZoneName == ZoneName)
					return MobileInputZones[i];
			}
			return null;
		}

		/// <summary>The zone of that name, made (whole screen, inactive) when there is none.</summary>
		public NxMobileInputZone FindorAddZone(string ZoneName)
		{
			if (string.IsNullOrEmpty(ZoneName))
				return null;
			NxMobileInputZone zone = FindZone(ZoneName);
			if (zone == null)
			{
				zone = new NxMobileInputZone(ZoneName);
				MobileInputZones.Add(zone);
			}
			return zone;
		}

		/// <summary>The named group becomes the active one: its zones take touches, the others none.</summary>
		public void ActivateInputGroup(string GroupName)
		{
			MobileInputGroup group = FindInputGroup(GroupName);
			if (group == null)
				return;
			CurrentMobileGroup = group;
			for (int i = 0; i < MobileInputZones.Count; ++i)
			{
				NxMobileInputZone zone = MobileInputZones[i];
				if (zone != null)
					zone.SetActive(group.AssociatedZones.Contains(zone));
			}
		}

		/// <summary>Puts the zones back to no touch (bForce: every zone, else only the active group's).</summary>
		public void InitializeInputZones(bool bForce)
		{
			for (int i = 0; i < MobileInputZones.Count; ++i)
			{
				NxMobileInputZone zone = MobileInputZones[i];
				if (zone == null)
					continue;
				if (bForce || (CurrentMobileGroup != null && CurrentMobileGroup.AssociatedZones.Contains(zone)))
					zone.ResetZone();
			}
		}

		public override void Tick(float DeltaTime)
		{
			base.Tick(DeltaTime);
			if (DeltaTime < 0f || CurrentMobileGroup == null)
				return;
			bool bDown = bPointerHeld || bPointerDown;
			List<NxMobileInputZone> zones = CurrentMobileGroup.AssociatedZones;
			for (int i = 0; i < zones.Count; ++i)
			{
				NxMobileInputZone zone = zones[i];
				if (zone != null)
					zone.UpdateTouch(bDown, bPointerDown && zone.Contains(PointerViewportLocation), PointerViewportLocation, DeltaTime);
			}
		}
	}
}
