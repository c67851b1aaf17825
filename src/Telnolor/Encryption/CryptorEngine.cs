namespace Telnolor.Encryption
{
	/// <summary>
	/// The engine's text cryptor, as the game calls it for its hidden resources (the HUD info file,
	/// the store key). By the rules of this project it decodes nothing: Decrypt hands the text on
	/// unchanged. Nothing hidden is decoded here and no decoder is written; data that is meant to be
	/// read here ships in plain form.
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
