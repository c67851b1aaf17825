using System;
using UnityEngine;

namespace Telnolor
{
	/// <summary>
	/// Constants shared by the engine and the game: the render/collision layers of pawns and the
	/// flag sets that block a pawn's skills or its AI attacks.
	/// The layers are the project's named layers ("Player", "Enemy", "Focused"), looked up once;
	/// a name the project does not define falls back to the user layer it has in the game
	/// (8, 9, 10), so the masks below always hold real bits.
	/// </summary>
	public static class CommonConstant
	{
		/// <summary>Layer of players' pawns and their meshes.</summary>
		public static readonly int msPlayerLayer = FindLayer("Player", 8);

		/// <summary>Layer of enemy pawns' meshes.</summary>
		public static readonly int msEnemyLayer = FindLayer("Enemy", 9);

		/// <summary>Layer a pawn's renderer moves to while its manual skill is focused (drawn by the glow camera).</summary>
		public static readonly int msFocusedLayer = FindLayer("Focused", 10);

		/// <summary>Culling mask of the focused layer alone.</summary>
		public static readonly int msFocusedLayerMask = 1 << msFocusedLayer;

		/// <summary>
		/// The layers whose colliders take part in hits and splash damage: Default (0, actors
		/// without a layer of their own), players and enemies.
		/// </summary>
		public static readonly int msCollisionLayerMask = (1 << 0) | (1 << msPlayerLayer) | (1 << msEnemyLayer);

		/// <summary>Why a pawn may not use its skills; none set means it may.</summary>
		[Flags]
		public enum ECanNotBeUsedSkillType
		{
			ECanNotBeUsedSkillType_None = 0,
			eCanNotBeUsed_None = ECanNotBeUsedSkillType_None,
			ECanNotBeUsedSkillType_Blind = 1 << 0,
		}

		/// <summary>Why the AI may not attack with a pawn; none set means it may.</summary>
		[Flags]
		public enum EAIAttackFlag
		{
			EAIAttackFlag_None = 0,
			EAIAttackFlag_NoWeapon = 1 << 0,
			EAIAttackFlag_Blind = 1 << 1,
		}

		static int FindLayer(string layerName, int fallbackLayer)
		{
			int layer = LayerMask.NameToLayer(layerName);
			return layer >= 0 && layer < 32 ? layer : fallbackLayer;
		}
	}
}
