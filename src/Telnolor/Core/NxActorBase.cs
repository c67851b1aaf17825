using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The root of the engine's scene objects: every actor, camera, gauge and level part is one.
	/// </summary>
	public class NxActorBase : MonoBehaviour
	{
	}
}
