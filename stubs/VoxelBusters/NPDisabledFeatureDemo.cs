// Stand-in for VoxelBusters NativePlugins.Demo NPDisabledFeatureDemo: the base of the demo components for features switched off in the plug-in's settings.
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
	/// <summary>A demo component of a switched-off feature: it does nothing (the feature is off).</summary>
	public class NPDisabledFeatureDemo : MonoBehaviour
	{
	}
}
