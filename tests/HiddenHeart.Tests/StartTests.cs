using System.IO;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class StartTests
	{
		// The start loads the boot scene, lets time pass, shows the screen and quits on its commands.
		[Fact]
		public void StartRunsTheBootSceneOnTypedCommands()
		{
			var output = new StringWriter();
			var host = Player.Boot(null, output);
			host.Run(new StringReader("wait 2\nshow\nclick Nowhere\nquit\nshow\n"));

			string printed = output.ToString();
			Assert.Contains("scene 0 Boot\n", printed);
			Assert.Contains("Main Camera\n", printed);
			Assert.Contains("nothing active is named Nowhere", printed);
			Assert.EndsWith("quit\n", printed);
			Assert.True(Time.time >= 2f);
			Assert.True(PlayerLoop.QuitRequested);
		}
	}
}
