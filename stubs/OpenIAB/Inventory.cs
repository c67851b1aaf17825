// Stand-in for OpenIAB (OnePF) Inventory: what the store says the player owns.
namespace OnePF
{
	/// <summary>
	/// The answer to a successful inventory query. The game reads nothing of it, and the stand-in's
	/// store answers an empty one.
	/// </summary>
	public class Inventory
	{
	}
}
