namespace CYRATIA.Managed
{
	/// <summary>
	/// The client's platform, sent with every request in the X-CYRATIA-Platform header as its number.
	/// </summary>
	public enum PlatformType
	{
		None = 0,
		PC = 1,
	}
}
