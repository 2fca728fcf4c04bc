// Stand-in: the state of the payment server (wallets, their payments and receipts) that the real
// service keeps; the payment server stand-in holds it in memory only.
using System;
using System.Collections.Generic;

namespace PaymentServer
{
	/// <summary>
	/// A wallet: the phone number is its login.
	/// </summary>
	public class Wallet
	{
		/// <summary>Phone number (10 digits), the login.</summary>
		public string Login = "";
		/// <summary>MD5 of the password as the client sends it (hex, the client's case).</summary>
		public string PasswordMd5 = "";
		/// <summary>Confirmation code sent by SMS at registration.</summary>
		public string Code = "";
		/// <summary>The code has been confirmed.</summary>
		public bool Registered;
		/// <summary>Balance in rubles.</summary>
		public decimal Balance;
	}

	/// <summary>
	/// Payment states; the values are the status numbers sent to the client (status attribute of 10, status of 8,
	/// status-id of 31), as Payment.ResolveState reads them: 27 processing, 32 successful, 160 unsuccessful.
	/// </summary>
	public enum ServerPaymentStatus
	{
		/// <summary>Accepted, not yet carried out.</summary>
		Processing = 27,
		/// <summary>Carried out: money moved.</summary>
		Done = 32,
		/// <summary>Refused (ResultCode says why).</summary>
		Failed = 160
	}

	/// <summary>
	/// A payment of a wallet to a provider.
	/// </summary>
	public class ServerPayment
	{
		/// <summary>The client's transaction number (its own id).</summary>
		public string Txn = "";
		public string Login = "";
		public string ProviderId = "";
		public string Account = "";
		/// <summary>Amount in rubles taken from the wallet.</summary>
		public decimal Amount;
		/// <summary>Amount in rubles credited to the account (without commission).</summary>
		public decimal AmountToProvider;
		/// <summary>Date and time the server took the payment.</summary>
		public DateTime Date = DateTime.Now;
		public ServerPaymentStatus Status = ServerPaymentStatus.Processing;
		/// <summary>Result code of the payment (0 = success; Global.InitStdResultCodes).</summary>
		public int ResultCode;
		/// <summary>Payment system (service-id of "from").</summary>
		public string PaySystem = "";
		/// <summary>Extra fields of the payment (name → value).</summary>
		public Dictionary<string, string> Extras = new Dictionary<string, string>();
		/// <summary>Code handed out when the payment is carried out (prvpin: the bought code; 501: the code to
		/// get the transfer); empty otherwise.</summary>
		public string Code = "";
	}

	/// <summary>
	/// Money that came into a wallet (a paid bill, a deposit).
	/// </summary>
	public class Receipt
	{
		public long Id;
		/// <summary>Wallet the money came to.</summary>
		public string Login = "";
		/// <summary>Who paid: a wallet's login, or a description.</summary>
		public string From = "";
		public decimal Amount;
		public DateTime Date = DateTime.Now;
		public string Comment = "";
	}
}
