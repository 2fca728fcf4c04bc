
/*
 * Telephony enums for address type, call log seek origin, call direction and caller ID
 * availability.
 */
namespace OpenNETCF.Phone
{
	public enum AddressType
	{
		Unknown = 0,
		International = 1,
		National = 2,
		NetworkSpecific = 3,
		Subscriber =	4,
		Alphanumeric = 5,
		Abbreviated = 6
	};

	public enum CallLogSeek
	{
		/// <summary>
		/// Seek origins are 2 and 4, so 0, 1 and 3 have no name.
		/// </summary>
		Beginning = 2,
		End = 4
	}

	public enum CallType
	{
		Missed = 0,
		Incoming = 1,
		Outgoing = 2,
	}

	public enum CallerIDType
	{
		Unavailable = 0,
		Blocked = 1,
		Available = 2,
	}
}
