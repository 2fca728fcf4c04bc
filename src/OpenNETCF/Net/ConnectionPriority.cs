namespace OpenNETCF.Net
{
	/// <summary>
	/// The priority of a connection request.
	/// </summary>
	public enum ConnectionPriority : int
	{
		/// <summary>
		/// Each level is a distinct single bit, listed from the largest value down.
		/// </summary>
		Voice = 0x00020000,
		UserInteractive = 0x00008000,
		UserBackground = 0x00002000,
		UserIdle = 0x00000800,
		HighPriorityBackground = 0x00000200,
		IdleBackground = 0x00000080,
		ExternalInteractive = 0x00000020,
		LowBackground  = 0x00000008,
		Cached  = 0x00000002
	}
}
