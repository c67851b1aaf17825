// Stand-in for VoxelBusters NativePlugins' utility service (NPBinding.Utility): opening the store page; no store is contacted.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public class UtilityService
	{
		/// <summary>The store identifier of the page that was opened last, or null.</summary>
		public string LastOpenedStoreIdentifier { get; private set; }

		/// <summary>Opens the app's page in the store (the rate-my-app answer).</summary>
		public void OpenStoreLink(string storeIdentifier)
		{
			LastOpenedStoreIdentifier = storeIdentifier ?? string.Empty;
			Debug.Log("NativePlugins: store page of \"" + LastOpenedStoreIdentifier + "\" opened");
		}
	}
}
