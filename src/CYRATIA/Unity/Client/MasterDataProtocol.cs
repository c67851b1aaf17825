namespace CYRATIA.Unity.Client
{
	/// <summary>
	/// Codes of the master data (the game tables) that client and server share.
	/// </summary>
	public class MasterDataProtocol
	{
		/// <summary>The kind of an "etc" persistent item (cgt_PlayPersistentItemInfo.EtcType).</summary>
		public enum EtcItemType
		{
			None = 0,
			Crystal = 1,
		}
	}
}
