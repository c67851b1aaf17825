/*
 * Declares a network connectivity demo type that adds nothing to its base.
 */
namespace VoxelBusters.NativePlugins.Demo
{
    public class NetworkConnectivityDemo : NPDisabledFeatureDemo
    {
    }
}
