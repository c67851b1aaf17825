// Stand-in for VoxelBusters.Utility URL: an address as the plug-in's calls take it.
namespace VoxelBusters.Utility
{
	public class URL
	{
		public URL(string urlString)
		{
			URLString = urlString ?? string.Empty;
		}

		public string URLString { get; private set; }
	}
}
