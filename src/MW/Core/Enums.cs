/*
 * Bill direction and status, payment state and user registration state. Every enum here starts at
 * zero, so zero is each one's default value.
 */
namespace MW.Core
{
	public enum BillDirection
	{
		In = 0,
		Out = 1
	}

	public enum BillStatus
	{
		Invoice = 0,
		Accept = 1,
		Reject = 2
	}

	public enum PaymentState
	{
		Successful = 0,
		Unsuccessful = 1,
		Processing = 2,
		Offline = 3,
		Online = 4
	}

	public enum UserState
	{
		NotRegistered = 0,
		WaitingRegistration = 1,
		Registered = 2
	}
}
