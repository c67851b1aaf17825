using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game's yes/no value for its flag sets: a set of reasons (such as
	/// HHGamePawn.bCanNotBeUsedSkill, CommonConstant.ECanNotBeUsedSkillType) counts as true when
	/// any reason is set. "bCanNotBeUsedSkill == HHBOOL.HHFalse" reads "nothing keeps the pawn
	/// from using its skills".
	/// </summary>
	public struct HHBOOL : IEquatable<HHBOOL>
	{
		public static readonly HHBOOL HHFalse = new HHBOOL(false);

		private readonly bool m_Value;

		private HHBOOL(bool value)
		{
			m_Value = value;
		}

		public static bool operator ==(CommonConstant.ECanNotBeUsedSkillType flags, HHBOOL value)
		{
			return (flags != CommonConstant.ECanNotBeUsedSkillType.ECanNotBeUsedSkillType_None) == value.m_Value;
		}

		public static bool operator !=(CommonConstant.ECanNotBeUsedSkillType flags, HHBOOL value)
		{
			return !(flags == value);
		}

		public bool Equals(HHBOOL other)
		{
			return m_Value == other.m_Value;
		}

		public override bool Equals(object obj)
		{
			return obj is HHBOOL && Equals((HHBOOL)obj);
		}

		public override int GetHashCode()
		{
			return m_Value.GetHashCode();
		}

		public override string ToString()
		{
			return m_Value ? "HHTrue" : "HHFalse";
		}
	}
}
