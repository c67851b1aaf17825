using System;
using System.Collections.Generic;

using Telnolor.HiddenHeart.GameHUD;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Another player's expedition as the co-op list shows it (HHCOOPListScene.FriendInfos): the
	/// ExpeditionUser of a MatchExpedition reply, so that the ready popup can put it straight into
	/// its List&lt;ExpeditionUser&gt; of chosen helpers, plus the figures the list is sorted by
	/// (ClientExpeditionUserComparer: not taken first, then BattlePower, then PlayerLevel).
	/// </summary>
	public class HHClientExpeditionUser : ExpeditionUser
	{
		/// <summary>True once this expedition has been taken as a helper; such entries sort last.</summary>
		public bool isTaken;

		/// <summary>
		/// The expedition's battle power: the sum of HHGameHUDHelper.CalculateBattlePower over its
		/// characters, the same sum that the ready popup shows for a chosen helper.
		/// </summary>
		public int BattlePower;

		/// <summary>
		/// The level the list shows for the player: the highest level among the expedition's
		/// characters (a matched user's own account level is not part of the reply).
		/// </summary>
		public int PlayerLevel;

		/// <summary>
		/// Makes the list entry of a matched user: the user's index, nickname and characters (the
		/// same list, not a copy) with BattlePower and PlayerLevel worked out from the characters.
		/// Null gives null.
		/// </summary>
		public static HHClientExpeditionUser GetHHOwnedCrestItemInfo(ExpeditionUser User)
		{
			if (User == null)
			{
				return null;
			}

			HHClientExpeditionUser result = new HHClientExpeditionUser();
			result.UserInfoIdx = User.UserInfoIdx;
			result.NickName = User.NickName;
			result.ExpeditionChars = User.ExpeditionChars ?? new List<ExpeditionChar>();
			result.isTaken = false;
			result.Refresh();
			return result;
		}

		/// <summary>Works BattlePower and PlayerLevel out from ExpeditionChars.</summary>
		private void Refresh()
		{
			BattlePower = 0;
			PlayerLevel = 0;
			if (ExpeditionChars == null)
			{
				return;
			}

			for (int i = 0, imax = ExpeditionChars.Count; i < imax; ++i)
			{
				ExpeditionChar expeditionChar = ExpeditionChars[i];
				if (expeditionChar == null)
				{
					continue;
				}
				BattlePower += HHGameHUDHelper.CalculateBattlePower(expeditionChar);
				PlayerLevel = Math.Max(PlayerLevel, expeditionChar.Level);
			}
		}
	}
}
