/*
 * Cell broadcast languages as bit flags, one bit per language, so several languages combine in one
 * value.
 */
using System;

namespace OpenNETCF.Phone.Sms
{
	[Flags()]
	public enum BroadcastLanguage
	{
		Unknown = 0x00000001,
		German = 0x00000002,
		English = 0x00000004,
		Italian = 0x00000008,
		French = 0x00000010,
		Spanish = 0x00000020,
		Dutch = 0x00000040,
		Swedish = 0x00000080,
		Danish = 0x00000100,
		Portuguese = 0x00000200,
		Finnish = 0x00000400,
		Norwegian = 0x00000800,
		Greek = 0x00001000,
		Turkish = 0x00002000,
		Hungarian = 0x00004000,
		Polish = 0x00008000,
		Czech = 0x00010000,
		/// <summary>
		/// ORs all 17 single bits, 0x1 through 0x10000, giving 0x1FFFF.
		/// </summary>
		All = Unknown | German | English | Italian | French | Spanish | Dutch 
			| Swedish | Danish | Portuguese | Finnish | Norwegian | Greek 
			| Turkish | Hungarian | Polish | Czech
	}
}
