// Stand-in for Unity's UnityEngine.LayerMask: a 32-bit mask of layers and the layer-name table, real math, only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private int m_Mask;

		// Unity's built-in layers. A name the game asks for that is not here takes the next
		// free user layer (8..31), the way the project's tag manager would have listed it.
		private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
		};
		private static int s_NextUserLayer = 8;

		public int value
		{
			get { return m_Mask; }
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		/// <summary>The layer index of the name; -1 for null or empty, or when all 32 layers are taken.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			lock (s_Layers)
			{
				int layer;
				if (s_Layers.TryGetValue(layerName, out layer))
				{
					return layer;
				}
				if (s_NextUserLayer > 31)
				{
					return -1;
				}
				layer = s_NextUserLayer++;
				s_Layers.Add(layerName, layer);
				return layer;
			}
		}
	}
}
