using UnityEngine;
using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Pool;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
	/// <summary> 면역 버프/디버프를 구현하기 위한 인벤토리 </summary>
	public class HHImmuneInventory : HHPassiveInventory
	{
		/// <summary>
		/// Adds no behaviour of its own; it works as a type marker over the passive inventory.
		/// </summary>
		public HHImmuneInventory() : base()
		{
		}
	}
}
