/*
 * Extends the engine damage type with JSON-serialized settings: whether a hit knocks down or
 * knocks back, which defense applies, whether the attack is melee, and the overlay color shown on
 * a hit, which is red unless set.
 */
namespace Telnolor.HiddenHeart {
	using UnityEngine;
	using System.ComponentModel;
	using Newtonsoft.Json;
	using DamageType = Telnolor.Engine.Game.NxDamageType;
	
	public class HHDamageType : DamageType {

		[JsonProperty][Description("True means If you suffer damage, knockdown become.")]
		public bool bKnockdown = false;
		[JsonProperty][Description("True means If you suffer damage, knock-back become.")]
		public bool bKnockback = false;

		/// <summary>
		/// bPhysical and bMagical are independent flags, so a damage type may set both or neither.
		/// </summary>
		[JsonProperty][Description("True means deal to physic defense.")]
		public bool bPhysical = false;
		[JsonProperty][Description("True means deal to magic defense.")]
		public bool bMagical = false;


		[JsonProperty][Description("if True, means attack type is melee. used for push back nearby enemy.")]
		public bool bMeleeDamage = false;

		[JsonProperty][Description("when take damage, update overlay pawn material color.")]
		public Color HitOverlayColor = Color.red;
		
		public HHDamageType(){
		}
	}
}
