using System.IO;
using Telnolor.HiddenHeart.HUD;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class HudHelperTests
	{
		// Unity's vectors compare equal within a small tolerance: its == is the comparison the game uses.
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True(expected == actual, "expected " + expected + ", was " + actual);
		}

		// The pawn indicator rides above its fighter while attached, and puts itself back to a plain
		// state when its object is turned off.
		[Fact]
		public void PawnIndicatorFollowsItsFighterAndResetsWhenDisabled()
		{
			Player.Boot(null, new StringWriter());
			var fighter = new GameObject("Fighter");
			var marker = new GameObject("Marker");
			marker.transform.localScale = new Vector3(2f, 2f, 1f);
			var indicator = marker.AddComponent<HHPawnIndicatorHelper>();

			indicator.Attach(fighter.transform, 1.5f);
			for (int frame = 0; frame < 30; frame++)
			{
				fighter.transform.position += new Vector3(0.1f, 0f, 0f);
				PlayerLoop.RunFrame();
			}

			Assert.True(indicator.IsAttached());
			Near(new Vector3(3f, 1.5f, 0f), marker.transform.position);
			Assert.Equal(HideFlags.HideInHierarchy, marker.hideFlags);

			marker.SetActive(false);
			PlayerLoop.RunFrame();
			Near(Vector3.one, marker.transform.localScale);
			Near(fighter.transform.position, marker.transform.position);

			marker.SetActive(true);
			indicator.bFlipped = true;
			indicator.SetLocation(new Vector3(5f, 2f, 0f), 10f, 3f);
			Near(new Vector3(12.75f, 2f, 0f), marker.transform.position);
			Near(new Vector3(-1f, 1f, 1f), marker.transform.localScale);
		}
	}
}
