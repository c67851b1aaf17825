using UnityEngine;

namespace HiddenHeart.Start
{
	/// <summary>
	/// The game's scenes by build index. Scenes are not files here: each builder makes the few objects
	/// that the scene holds in Unity and sets the fields that the scene would have set.
	/// </summary>
	public static class Scenes
	{
		public const int Boot = 0;

		public static void Register()
		{
			PlayerLoop.RegisterScene(Boot, "Boot", BuildBoot);
		}

		// Level 0: the boot scene. For now it holds its main camera.
		static void BuildBoot()
		{
			var camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
		}
	}
}
