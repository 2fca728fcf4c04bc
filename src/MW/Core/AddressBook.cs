/*
 * Wraps the collection of address book entries, exposed through Items.
 */
namespace MW.Core
{
	public class AddressBook
	{
		private AddressBookItemsCollection items = new AddressBookItemsCollection();
		
		public AddressBook()
		{
		}

		public AddressBookItemsCollection Items
		{
			get {return this.items;}
		}

	}
}
