// Stand-in for VoxelBusters NativePlugins NPSettings: the plug-in's settings asset, of which the game reads the application's store identifier.
namespace VoxelBusters.NativePlugins
{
	public static class NPSettings
	{
		public static ApplicationSettings Application { get; } = new ApplicationSettings();

		public class ApplicationSettings
		{
			/// <summary>The app's identifier in the store, as the plug-in's settings asset holds it.</summary>
			public string StoreIdentifier { get; } = "HiddenHeart";
		}
	}
}
