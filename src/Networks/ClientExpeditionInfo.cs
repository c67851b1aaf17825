using System;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The client's view of one member of the player's expedition (the squad registered for a
	/// match type): the owned character as the server sent it (every OwnedCharInfo field, so it
	/// can stand wherever an OwnedCharInfo is expected) plus the squad slot it is placed in.
	/// HHNetworkPlayer keeps one list per match type (MyExpeditions, GetExpeditions,
	/// GetExpedition); HHExtension fills entries from OwnedCharInfo, from another entry and from
	/// the server's ExpeditionInfoData / PunitiveExpeditionInfoData.
	/// </summary>
	[Serializable]
	public class ClientExpeditionInfo : OwnedCharInfo
	{
		/// <summary>
		/// The squad slot, 1-based (slot 1 is the leader). 0 means the character is not placed in
		/// a slot (HHExtension.Convert of an OwnedCharInfo).
		/// </summary>
		public int EquipSlotIdx { get; set; }
	}
}
