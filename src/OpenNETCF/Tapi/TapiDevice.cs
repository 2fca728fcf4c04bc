
/*
 * Caller ID presentation options and a plain struct of strings identifying a device and its
 * subscriber.
 */
namespace OpenNETCF.Tapi
{
	public enum CALLER_ID_OPTIONS
	{
		DEFAULT = 0,
		BLOCK = 0x00000001,
		PRESENT	= 0x00000002
	}

	public struct GeneralInfo
	{
		public string Manufacturer;
		public string Model;
		public string Revision;
		public string SerialNumber;
		public string SubscriberNumber;
	}
}
