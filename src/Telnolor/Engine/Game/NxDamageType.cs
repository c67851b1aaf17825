using System.ComponentModel;
using Newtonsoft.Json;
using UnityEngine;

namespace Telnolor.Engine.Game
{
	/// <summary>
	/// How a kind of damage behaves. The world info holds one per damage type name (read from the
	/// game's damage type file, or a class's defaults) and hands out its values by name
	/// (NxWorldInfo.GetDamageTypeValue); the game's damage types add their own fields.
	/// </summary>
	public class NxDamageType : ScriptableObject
	{
		[JsonProperty][Description("True means armor reduces this damage.")]
		public bool bArmorStops = true;

		[JsonProperty][Description("True means the world (a fall, a trap of the level) caused the damage, not a player.")]
		public bool bCausedByWorld = false;

		[JsonProperty][Description("True means the screen of the player who is hit flashes.")]
		public bool bFlashlight = false;

		[JsonProperty][Description("Colour of the flash.")]
		public Color FlashLineColor = Color.white;

		[JsonProperty][Description("Strength of the flash (0..1).")]
		public float FlashStrength = 0.5f;

		[JsonProperty][Description("Seconds that the flash is on in each loop.")]
		public float FlashDrationOn = 0.1f;

		[JsonProperty][Description("Seconds that the flash is off in each loop.")]
		public float FlashDurationOff = 0.1f;

		[JsonProperty][Description("How many times the flash repeats.")]
		public int FlashLoopCount = 1;

		public NxDamageType()
		{
		}
	}
}
