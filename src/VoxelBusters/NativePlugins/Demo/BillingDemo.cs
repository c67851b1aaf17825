/*
 * Declares a billing demo type that adds nothing to its base.
 */
namespace VoxelBusters.NativePlugins.Demo
{
    public class BillingDemo : NPDisabledFeatureDemo
    {
    }
}
