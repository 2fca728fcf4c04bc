/*
 * Enumerations and plain structs for cellular data settings: GPRS quality classes, bearer speeds,
 * compression and radio link parameters, and TAPI line address capability, state, answer and
 * barring flags. The structs hold only public fields and have no methods. C# lays struct fields
 * out in declaration order by default, so field order and types fix each struct's memory layout.
 */
using System;

namespace OpenNETCF.Tapi
{
	/// <summary>
	/// 0 is unknown and 1 is subscribed; the predictive classes start at 2.
	/// </summary>
	public enum GPRSDELAYCLASS
	{
		UNKNOWN = 0,
		SUBSCRIBED = 1,
		PREDICTIVE1 = 2,
		PREDICTIVE2 = 3,
		PREDICTIVE3 = 4,
		BESTEFFORT = 5
	};

	public enum GPRSPRECEDENCECLASS
	{
		UNKNOWN = 0,
		SUBSCRIBED = 1,
		HIGH = 2,
		NORMAL = 3,
		LOW = 4
	};

	/// <summary>
	/// CLASS_n has the value n + 1, because 0 and 1 are taken by unknown and subscribed; for
	/// example, CLASS_3 is 4.
	/// </summary>
	public enum GPRSRELIABILITYCLASS
	{
		CLASS_UNKNOWN = 0,
		CLASS_SUBSCRIBED = 1,
		CLASS_1 = 2,
		CLASS_2 = 3,
		CLASS_3 = 4,
		CLASS_4 = 5,
		CLASS_5 = 6
	};

	/// <summary>
	/// Codes run without gaps from 0 to 0x23 (35) and are sequence numbers, not rates. For example,
	/// SPEED_9600_V32 is 0x0F (15), not 9600.
	/// </summary>
	public enum CELLDEVCONFIG_SPEED
	{
		SPEED_UNKNOWN = 0,
		SPEED_AUTO = 0x00000001,
		SPEED_300_V21 = 0x00000002,
		SPEED_300_V110 = 0x00000003,
		SPEED_1200_V22 = 0x00000004,
		SPEED_1200_75_V23 = 0x00000005,
		SPEED_1200_V110 = 0x00000006,
		SPEED_1200_V120 = 0x00000007,
		SPEED_2400_V22BIS = 0x00000008,
		SPEED_2400_V26TER = 0x00000009,
		SPEED_2400_V110 = 0x0000000A,
		SPEED_2400_V120 = 0x0000000B,
		SPEED_4800_V32 = 0x0000000C,
		SPEED_4800_V110 = 0x0000000D,
		SPEED_4800_V120 = 0x0000000E,
		SPEED_9600_V32 = 0x0000000F,
		SPEED_9600_V34 = 0x00000010,
		SPEED_9600_V110 = 0x00000011,
		SPEED_9600_V120 = 0x00000012,
		SPEED_14400_V34 = 0x00000013,
		SPEED_14400_V110 = 0x00000014,
		SPEED_14400_V120 = 0x00000015,
		SPEED_19200_V34 = 0x00000016,
		SPEED_19200_V110 = 0x00000017,
		SPEED_19200_V120 = 0x00000018,
		SPEED_28800_V34 = 0x00000019,
		SPEED_28800_V110 = 0x0000001A,
		SPEED_28800_V120 = 0x0000001B,
		SPEED_38400_V110 = 0x0000001C,
		SPEED_38400_V120 = 0x0000001D,
		SPEED_48000_V110 = 0x0000001E,
		SPEED_48000_V120 = 0x0000001F,
		SPEED_56000_V110 = 0x00000020,
		SPEED_56000_V120 = 0x00000021,
		SPEED_56000_TRANSP = 0x00000022,
		SPEED_64000_TRANSP = 0x00000023
	}

	/// <summary>
	/// dwSpeed is an int-based enum, so the struct holds three 32-bit values.
	/// </summary>
	public struct CELLBEARERINFO
	{
		public CELLDEVCONFIG_SPEED dwSpeed;
		public int dwService;
		public int dwConnectionElement;
	}

	public struct CELLDATACOMPINFO
	{
		public int dwDirection;
		public int dwRequired;
		public int dwMaxDictEntries;
		public int dwMaxStringLength;
	}

	public struct CELLGPRSQOSSETTINGS
	{
		public GPRSPRECEDENCECLASS dwPrecedenceClass;
		public GPRSDELAYCLASS dwDelayClass;
		public GPRSRELIABILITYCLASS dwReliabilityClass;
		public PEAKTHRUCLASS dwPeakThruClass;
		public MEANTHRUCLASS dwMeanThruClass;
	}

	public struct CELLRADIOLINKINFO
	{
		public int dwVersion;
		public int dwIws;
		public int dwMws;
		public int dwAckTimer;
		public int dwRetransmitAttempts;
		public int dwResequenceTimer;
	}

	/// <summary>
	/// Thirty single-bit flags from 0x1 to 0x20000000; for example, SECURE | DIALED is 0x24.
	/// </summary>
	[Flags()]
	public enum LINEADDRCAPFLAGS
	{
		FWDNUMRINGS = 0x00000001,
		PICKUPGROUPID = 0x00000002,
		SECURE = 0x00000004,
		BLOCKIDDEFAULT = 0x00000008,
		BLOCKIDOVERRIDE = 0x00000010,
		DIALED = 0x00000020,
		ORIGOFFHOOK = 0x00000040,
		DESTOFFHOOK = 0x00000080,
		FWDCONSULT = 0x00000100,
		SETUPCONFNULL = 0x00000200,
		AUTORECONNECT = 0x00000400,
		COMPLETIONID = 0x00000800,
		TRANSFERHELD = 0x00001000,
		TRANSFERMAKE = 0x00002000,
		CONFERENCEHELD = 0x00004000,
		CONFERENCEMAKE = 0x00008000,
		PARTIALDIAL = 0x00010000,
		FWDSTATUSVALID = 0x00020000,
		FWDINTEXTADDR = 0x00040000,
		FWDBUSYNAADDR = 0x00080000,
		ACCEPTTOALERT = 0x00100000,
		CONFDROP = 0x00200000,
		PICKUPCALLWAIT = 0x00400000,
		PREDICTIVEDIALER = 0x00800000,
		QUEUE = 0x01000000,
		ROUTEPOINT = 0x02000000,
		HOLDMAKESNEW = 0x04000000,
		NOINTERNALCALLS = 0x08000000,
		NOEXTERNALCALLS = 0x10000000,
		SETCALLINGID = 0x20000000
	}

	[Flags()]
	public enum LINEADDRESSMODE
	{
		ADDRESSID = 0x00000001,
		DIALABLEADDR = 0x00000002
	}

	[Flags()]
	public enum LINEADDRESSSTATE
	{
		OTHER = 0x00000001,
		DEVSPECIFIC = 0x00000002,
		INUSEZERO = 0x00000004,
		INUSEONE = 0x00000008,
		INUSEMANY = 0x00000010,
		NUMCALLS = 0x00000020,
		FORWARD = 0x00000040,
		TERMINALS = 0x00000080,
		CAPSCHANGE = 0x00000100
	}

	/// <summary>
	/// Marked Flags, but NONE is 1, so no member stands for an empty set.
	/// </summary>
	[Flags()]
	public enum LINEANSWERMODE
	{
		NONE = 0x00000001,
		DROP = 0x00000002,
		HOLD = 0x00000004
	}

	/// <summary>
	/// Nine bits from 0x1 to 0x100. ALL, ALL_OUT and ALL_IN are bits of their own, not unions of
	/// the other members.
	/// </summary>
	[Flags()]
	public enum LINEBARRMODE
	{
		OUT = 0x00000001,
		OUT_INT = 0x00000002,
		OUT_INTEXTOHOME = 0x00000004,
		IN = 0x00000008,
		IN_ROAM = 0x00000010,
		IN_NOTINSIM = 0x00000020,
		ALL = 0x00000040,
		ALL_OUT = 0x00000080,
		ALL_IN = 0x00000100
	}
}
