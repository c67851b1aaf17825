using System.IO;
using HiddenHeart.Start;
using Xunit;

// The player's state (objects, clock, scenes) is one per process, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HiddenHeart.Tests
{
	static class Player
	{
		/// <summary>A new player booted into the scene, as the start does it; what it prints goes to the writer.</summary>
		public static Host Boot(string scene, StringWriter output)
		{
			var host = new Host(output);
			host.Boot(scene);
			return host;
		}
	}
}
