// Stand-in for VoxelBusters.Utility GUIScrollView: the demos' IMGUI scroll view, which the game's copy of the demos only holds a field of.
namespace VoxelBusters.Utility
{
	public class GUIScrollView
	{
	}
}
