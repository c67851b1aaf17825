/*
 * NxPlayerStart subclass that adds only a constructor calling the base.
 */
using Telnolor.Core;
using Telnolor.Level;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// 玩家出生位置
	/// </summary>
	public class HHPlayerStart : NxPlayerStart
	{
		public HHPlayerStart() : base()
		{
		}
	}
}
