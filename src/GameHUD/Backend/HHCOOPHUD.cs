/*
 * Backend HUD that keeps all of the shared base behaviour but reports COOP as its match type.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHCOOPHUD :  HHBackendHudBase
	{
		protected override MatchType CurrentMatchType
		{
			get
			{
				return MatchType.COOP;
			}
		}		
	}
}
