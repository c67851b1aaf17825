namespace Telnolor.Encryption
{
	/// <summary>
	/// The engine's text cryptor, as the game calls it for the HUD info file and the store key:
	/// Decrypt hands the text on unchanged.
	/// </summary>
	public static class CryptorEngine
	{
		/// <summary>
		/// Returns text unchanged (null stays null). bUseDefaultKey is accepted for the callers'
		/// sake and changes nothing.
		/// </summary>
		public static string Decrypt(string text, bool bUseDefaultKey)
		{
			return text;
		}
	}
}
