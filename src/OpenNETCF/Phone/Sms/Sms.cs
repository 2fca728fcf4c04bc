/*
 * Enumerations for SMS encoding, delivery, message class and options, waiting-message
 * notifications, replace options and send or receive mode.
 */
using System;

namespace OpenNETCF.Phone.Sms
{
	/// <summary>
	/// Internal, so only code in this assembly can name it.
	/// </summary>
	internal enum DataEncoding
	{
		Optimal = 0,
		Gsm = 1,
		Ucs2 = 2
	}

	public enum DeliveryOptions
	{
		None = 0,
		NoRetry = 1
	}

	public enum MessageClass
	{
		Class0 = 0,
		Class1 = 1,
		Class2 = 2,
		Class3 = 3,
		ClassUnspecified = 4
	}

	/// <summary>
	/// Bit options: ReplyPath | StatusReport is 3, and adding Discard gives 7.
	/// </summary>
	[Flags()]
	public enum MessageOptions
	{
		None = 0,
		ReplyPath = 1,
		StatusReport = 2,
		Discard = 4
	}

	public enum NotificationIndicatorType
	{
		None = 0,
		Line1 = 1,
		Line2 = 2
	}

	public enum NotificationMessageWaitingType
	{
		None = 0,
		Generic = 1,
		VoiceMail = 2,
		Fax = 3,
		EMail = 4,
		Other = 5
	}

	
	public enum ReplaceOption
	{
		None = 0,
		ReplaceType1 = 1,
		ReplaceType2 = 2,
		ReplaceType3 = 3,
		ReplaceType4 = 4,
		ReplaceType5 = 5,
		ReplaceType6 = 6,
		ReplaceType7 = 7,
		ReturnCall = 8,
		DePersonalization = 9
	}


	/// <summary>
	/// Receive | Send is 3, meaning both directions.
	/// </summary>
	[Flags()]
	public enum SmsMode
	{
		Receive = 1,
		Send = 2
	}
}
