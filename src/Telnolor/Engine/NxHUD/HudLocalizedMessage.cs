using Telnolor.Engine.Message;
using UnityEngine;

namespace Telnolor.Engine.NxHUD
{
	/// <summary>A message that the HUD shows until EndOfLife (see NxHUD.LocalizedMessage).</summary>
	public class HudLocalizedMessage
	{
		public NxLocalizedMessage Message;
		public int Switch;
		public string StringMessage = string.Empty;
		/// <summary>When the message goes away (Time.time).</summary>
		public float EndOfLife;
		public float Lifetime;
		public Color DrawColor = Color.white;
		/// <summary>How many times in a row the message came.</summary>
		public int Count;

		public bool IsShown { get { return Message != null && EndOfLife > Time.time; } }

		public void Clear()
		{
			Message = null;
			Switch = 0;
			StringMessage = string.Empty;
			EndOfLife = 0f;
			Lifetime = 0f;
			Count = 0;
		}
	}
}
