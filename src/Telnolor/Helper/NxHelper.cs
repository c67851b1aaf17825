using System;
using Telnolor.Core;
using Telnolor.Engine;
using UnityEngine;

namespace Telnolor.Helper
{
	/// <summary>The engine's common helpers: the network role of this device and asset package names.</summary>
	public static class NxHelper
	{
		/// <summary>A place far from every level, where new objects wait until they are put in place.</summary>
		public static readonly Vector3 outOfTheWay = new Vector3(-100000f, -100000f, 0f);

		/// <summary>The extension of an asset package file.</summary>
		public const string PackageExtension = ".unity3d";

		/// <summary>How this device takes part in a game.</summary>
		public enum ENetMode { Standalone, Server, Client }

		/// <summary>Matches run on the device itself; the game server only keeps the records.</summary>
		public static ENetMode NetMode = ENetMode.Standalone;

		/// <summary>This device runs the game without a network peer.</summary>
		public static bool isStandAlone() { return NetMode == ENetMode.Standalone; }

		/// <summary>This device decides what happens in the game (spawning, damage), as a server would.</summary>
		public static bool isAuthourity() { return NetMode != ENetMode.Client; }

		/// <summary>
		/// Spawns an actor of type T on this device: a new object with the actor, put at location and
		/// rotation with its owner (and the owner's instigator) set before it wakes. It begins play at its
		/// Start, as a new object's scripts do, so the spawner sets it up first (the game gives a pawn its
		/// items before the pawn makes its moves, among them one for each of its skills).
		/// </summary>
		public static T SpawnLocal<T>(Vector3 location, Quaternion rotation, NxActor owner, NetworkViewID viewID = default(NetworkViewID)) where T : NxActor
		{
			return (T)SpawnLocal(typeof(T), location, rotation, owner, viewID);
		}

		/// <summary>As SpawnLocal&lt;T&gt;, with the actor's class given (a subclass of T).</summary>
		public static T SpawnLocal<T>(Type actorClass, Vector3 location, Quaternion rotation, NxActor owner, NetworkViewID viewID = default(NetworkViewID)) where T : NxActor
		{
			return SpawnLocal(actorClass ?? typeof(T), location, rotation, owner, viewID) as T;
		}

		static NxActor SpawnLocal(Type actorClass, Vector3 location, Quaternion rotation, NxActor owner, NetworkViewID viewID)
		{
			var host = new GameObject(actorClass.Name);
			host.SetActive(false);
			var actor = (NxActor)host.AddComponent(actorClass);
			host.transform.position = location;
			host.transform.rotation = rotation;
			actor.Owner = owner;
			actor.Instigator = owner as NxGamePawn ?? (owner != null ? owner.Instigator : null);
			// A pawn spawned by a controller is that controller's from its first moment (it possesses
			// the pawn as the pawn begins play).
			if (actor is NxGamePawn && owner is Telnolor.Engine.Controller.NxController)
				((NxGamePawn)actor).Controller = (Telnolor.Engine.Controller.NxController)owner;
			host.SetActive(true);
			return actor;
		}

		/// <summary>
		/// The package file of a full asset name, the dotted path of its package and the object's name:
		/// "GameHUD.TeamHUD.HealthBar" is in "GameHUD.TeamHUD.unity3d".
		/// </summary>
		public static string ExtractAssetPackageNameWithExtension(string assetPackageNameHasAssetName)
		{
			if (string.IsNullOrEmpty(assetPackageNameHasAssetName)) return string.Empty;
			int dot = assetPackageNameHasAssetName.LastIndexOf('.');
			return dot <= 0 ? string.Empty : assetPackageNameHasAssetName.Substring(0, dot) + PackageExtension;
		}

		/// <summary>
		/// The folder of a full asset name's package file under the content folder (packages lie
		/// side by side, so it is empty) and, in onlyAssetPackageName, the package file's name.
		/// </summary>
		public static string PackagePathFromPackageFullName(string assetPackageNameHasAssetName, out string onlyAssetPackageName)
		{
			onlyAssetPackageName = ExtractAssetPackageNameWithExtension(assetPackageNameHasAssetName);
			return string.Empty;
		}

		/// <summary>
		/// A dotted package path as a file path: "A.B.C" with "png" is "A/B/C.png"; the last part,
		/// the asset's own name, comes back in assetName.
		/// </summary>
		public static string PackagePathToFullPath(string InPackagePath, string fileExt, out string assetName)
		{
			assetName = string.Empty;
			if (string.IsNullOrEmpty(InPackagePath)) return string.Empty;
			string[] parts = InPackagePath.Split('.');
			assetName = parts[parts.Length - 1];
			string folder = string.Join("/", parts, 0, parts.Length - 1);
			string file = string.IsNullOrEmpty(fileExt) ? assetName : assetName + "." + fileExt;
			return folder.Length == 0 ? file : folder + "/" + file;
		}
	}
}
