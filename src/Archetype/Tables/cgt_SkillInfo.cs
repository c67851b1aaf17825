using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A skill (SID): damage, cool time, range and up to two curious (status) effects.
	/// Filled from the game data files (Resources GameData/SkillInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_SkillInfo
	{
		public int Idx { get; set; }
		public string SID { get; set; }
		public int EquipIdx { get; set; }
		public string Name { get; set; }
		public int SkillType { get; set; }
		public int MinOwnerLev { get; set; }
		public int MaxOwnerLev { get; set; }
		public int AutoSkillPriority { get; set; }
		public int Damage { get; set; }
		public float SkillCoefficient { get; set; }
		public float FixedDamage { get; set; }
		public float CoolTime { get; set; }
		public int RangeType { get; set; }
		public float Range { get; set; }
		public float SeqInterval { get; set; }
		public int IsPenetration { get; set; }
		public float Speed { get; set; }
		public int Motion { get; set; }
		public float SkillRange { get; set; }
		public int CuriousType { get; set; }
		public float ApplyValue { get; set; }
		public float KeepTime { get; set; }
		public string OverrideOpt { get; set; }
		public int CuriousType2 { get; set; }
		public float ApplyValue2 { get; set; }
		public float KeepTime2 { get; set; }
		public string OverrideOpt2 { get; set; }
		public string Icon { get; set; }
		public int SkillImpactEffectIdx { get; set; }
		public string Text { get; set; }
		public string ActionDescription { get; set; }
		public string Description { get; set; }
	}
}
