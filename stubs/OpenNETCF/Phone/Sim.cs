// Stand-in for OpenNETCF.Phone.Sim.Sim and PhonebookEntry (the SIM card: its own numbers and its
// phonebook). On the stand-in device they come from its state folder (MW_DEVICE): own-number.txt
// holds the phone's own number, sim.txt the phonebook as lines "<name>\t<number>". Absent files mean
// none.
using System;
using System.Collections.Generic;
using Microsoft.WindowsMobile.StandIn;

namespace OpenNETCF.Phone.Sim
{
	/// <summary>
	/// An entry of a SIM phonebook.
	/// </summary>
	public class PhonebookEntry
	{
		private string text = "";
		private string address = "";

		/// <summary>
		/// The name of the entry.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		/// <summary>
		/// The phone number of the entry.
		/// </summary>
		public string Address
		{
			get { return address; }
			set { address = value; }
		}
	}

	/// <summary>
	/// The SIM card of the phone.
	/// </summary>
	public class Sim
	{
		/// <summary>
		/// The phone's own numbers: the non-empty lines of own-number.txt (none without it).
		/// </summary>
		public PhonebookEntry[] OwnNumbers
		{
			get
			{
				List<PhonebookEntry> numbers = new List<PhonebookEntry>();
				foreach (string[] pair in DeviceFolder.ReadPairs("own-number.txt"))
				{
					PhonebookEntry entry = new PhonebookEntry();
					entry.Address = pair[0];
					numbers.Add(entry);
				}
				return numbers.ToArray();
			}
		}

		/// <summary>
		/// The SIM phonebook, from sim.txt.
		/// </summary>
		public PhonebookEntry[] Phonebook
		{
			get
			{
				List<PhonebookEntry> entries = new List<PhonebookEntry>();
				foreach (string[] pair in DeviceFolder.ReadPairs("sim.txt"))
				{
					PhonebookEntry entry = new PhonebookEntry();
					entry.Text = pair[0];
					entry.Address = pair[1];
					entries.Add(entry);
				}
				return entries.ToArray();
			}
		}
	}
}
