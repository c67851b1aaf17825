using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// What every actor of the engine answers, in the scene (NxActor) or not (KActor): where it is,
	/// its team (an actor is taken for its team's number, ITeamInfo), and its place in the list of
	/// all actors (NxActor.AllActors / NextActor).
	/// </summary>
	public interface IActor : ITeamInfo
	{
		Transform GetTransform();
		Vector3 GetLocation();
		void SetLocation(Vector3 newLocation);
		Quaternion GetRotation();
		void SetRotation(Vector3 newRotation);
		Vector3 GetScale();
		void SetScale(Vector3 newScale);

		NxTeamInfo GetTeam();
		bool IsSameTeam(IActor Other);
		bool IsSameTeam(ITeamInfo Other);

		/// <summary>Being destroyed: no longer part of the game.</summary>
		bool bDeleteMe { get; }
		/// <summary>Projectiles and area damage can hit it.</summary>
		bool bProjTarget { get; }
		/// <summary>The next actor in the list of all actors.</summary>
		IActor NextActor { get; set; }
		/// <summary>This actor's own time scale (1: normal).</summary>
		float CustomTimeDilation { get; set; }
	}
}
