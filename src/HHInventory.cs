/*
 * Base inventory item that stores the receiving pawn as an HHGamePawn when given, and otherwise
 * derives it lazily from Instigator.
 */
using UnityEngine;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// 定制道具基类
	/// </summary>
	public class HHInventory : KInventory
	{
		private HHGamePawn _myGamePawn;
		public HHGamePawn myGamePawn
		{
			get
			{
				// Falls back to Instigator only while nothing is stored; stays null if Instigator
				// is not an HHGamePawn.
				if (_myGamePawn == null)
				{
					_myGamePawn = this.Instigator as HHGamePawn;
                }
				return _myGamePawn;
			}

			set
			{
				_myGamePawn = value;
			}
		}

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            _myGamePawn = thisPawn as HHGamePawn;
            
            base.GivenTo(thisPawn, bDoNotActivate);
        }
    }
}
