// Stand-in for VoxelBusters NativePlugins NPBinding (global): the native services that the game calls.
using VoxelBusters.NativePlugins;

/// <summary>The native plug-in's services, one each for the life of the program.</summary>
public static class NPBinding
{
	public static NotificationService NotificationService { get; } = new NotificationService();

	public static MediaLibrary MediaLibrary { get; } = new MediaLibrary();

	public static UI UI { get; } = new UI();

	public static UtilityService Utility { get; } = new UtilityService();
}
