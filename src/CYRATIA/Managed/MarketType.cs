namespace CYRATIA.Managed
{
	/// <summary>
	/// The store the client was bought from: sent in the X-CYRATIA-Market header and, as a number,
	/// in the billing requests (MarketType field).
	/// </summary>
	public enum MarketType
	{
		None = 0,
		Steam = 1,
	}
}
