using System;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A group of touch zones a player controller needs (set in the scene): the group's name and the
	/// names of its zones. The controller builds the group on its NxMobilePlayerInput.
	/// </summary>
	[Serializable]
	public class RequieMobileInputGroup
	{
		public string GroupName;
		public string[] AssociatedZoneNames;
	}
}
