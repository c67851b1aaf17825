namespace CYRATIA.Managed
{
	/// <summary>
	/// The digest that EncryptExtensions.ComputeHashString computes. The session secret of the
	/// protocol is the SHA256 digest of the agreed session key (see NetHttpClient).
	/// </summary>
	public enum HashType
	{
		SHA256,
	}
}
