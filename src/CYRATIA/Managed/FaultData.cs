namespace CYRATIA.Managed
{
	/// <summary>
	/// The fault part of every response (HHProtocol.APIResponse.Fault, or "Fault" in the JSON).
	/// HasError with a negative Code is an error the client shows (Message; -999 also closes the
	/// app); a zero or positive Code is informational. RedirectURL is where the client may send the
	/// player after the message (empty when there is none). NetHttpClient makes one itself when
	/// the server cannot be reached (Code -1) or answers with an HTTP error (Code -status).
	/// </summary>
	public class FaultData
	{
		public bool		HasError { get; set; }
		public int		Code { get; set; }
		public string	Message { get; set; }
		public string	RedirectURL { get; set; }
	}
}
