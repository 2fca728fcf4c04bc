/*
 * Codes are grouped by their high hex digit: 0x10 is connected, 0x20–0x26 are disconnected or
 * failed, 0x40–0x42 are waiting to connect, and 0x80–0x81 are waiting to disconnect.
 */
namespace OpenNETCF.Net
{
	/// <summary>
	/// Status of a connection
	/// </summary>
	public enum ConnectionStatus
	{
		Unknown = 0x00,
		Connected = 0x10,
		Disconnected = 0x20,
		ConnectionFailed = 0x21,
		ConnectionCancelled = 0x22,
		ConnectionDisabled = 0x23,
		NoPathToDestination = 0x24,
		WaitingForPath = 0x25,
		WaitingForPhone = 0x26,
		WaitingConnection = 0x40,
		WaitingForResource = 0x41,
		WaitingForNetwork = 0x42,
		WaitingDisconnection = 0x80,
		WaitingConnectionAbort = 0x81,
	}
}
