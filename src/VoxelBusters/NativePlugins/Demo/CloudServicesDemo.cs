/*
 * Declares a cloud services demo type that adds nothing to its base.
 */
namespace VoxelBusters.NativePlugins.Demo
{
    public class CloudServicesDemo : NPDisabledFeatureDemo
    {

    }
}
