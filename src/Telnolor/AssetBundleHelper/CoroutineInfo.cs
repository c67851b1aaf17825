using UnityEngine;

namespace Telnolor.AssetBundleHelper
{
	/// <summary>A yield instruction and whether the coroutine that waits on it has got past it.</summary>
	public class CoroutineInfo
	{
		public YieldInstruction instruction;
		public bool done;
	}
}
