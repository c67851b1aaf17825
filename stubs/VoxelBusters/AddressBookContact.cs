// Stand-in for VoxelBusters NativePlugins AddressBookContact: a contact of the address book, which the game's copy of the demos only holds a field of.
namespace VoxelBusters.NativePlugins
{
	public class AddressBookContact
	{
	}
}
