/*
 * Holds payment data shared by address book entries and payments: provider, field values, account,
 * amounts, date and result codes. The charged Amount is derived lazily from ClientAmount plus the
 * provider's commission and is cached until it is set again. ProviderID can resolve the Provider
 * from the global provider tree, and each construction stamps a time-based transaction ID.
 */
using System;

namespace MW.Core
{
	public abstract class PaymentBase
	{
        long transactionID = 0;
		private FieldItemGroup fields;
		private Provider provider;
        private Money clientAmount;
        private Money amount;
        private string accountMasked;
        private string account;
        private DateTime payDate;
        private string resultCode;
        private string prv_id;
        private string comment = null;
        private string strongResultValue = "";
        private string code = "";

        public abstract string ActionText { get; }
        public abstract string StateValue { get; set; }
		
		public PaymentBase()
		{
            this.prv_id = String.Empty;
			this.Provider = new Provider();
			this.fields = new FieldItemGroup();
			this.Account = String.Empty;
			this.AccountMasked = String.Empty;
			this.Amount = null;
            this.ClientAmount = new Money();
			this.Comment = String.Empty;
			this.PayDate = System.DateTime.Now;
			this.ResultCode = "0";
			this.TransactionID = this.GenerateTransaction();
		}

		/// <summary>
		/// Field values start as a clone of the provider's field group. ProviderID is assigned
		/// while Provider is still null, so its lookup is skipped and the given provider is kept.
		/// </summary>
		public PaymentBase(Provider provider)
		{
			this.ProviderID = provider.ID;
			this.Provider = provider;
			this.fields = (FieldItemGroup)provider.Fields.Clone();
			this.Account = String.Empty;
			this.AccountMasked = String.Empty;
			this.Amount = null;
            this.ClientAmount = new Money();
			this.Comment = String.Empty;
			this.PayDate = System.DateTime.Now;
			this.ResultCode = "0";
			this.TransactionID = this.GenerateTransaction();
		}

		public FieldItemGroup Fields
		{
			get {return this.fields;}
		}

		public long TransactionID  
		{
			get {return this.transactionID;}
			set {this.transactionID = value;}
		}

		public virtual Provider Provider
		{
			get {return this.provider;}
			set {this.provider = value;}
		}

		/// <summary>
		/// The setter looks the ID up in Global.ProviderTree only when a Provider exists with an
		/// empty ID; a failed lookup is logged and the ID is stored anyway.
		/// </summary>
		public string ProviderID
		{
			get {return this.prv_id.Trim();}
			set 
			{
				if (this.Provider!=null)
                    if (this.Provider.ID==String.Empty)
				{
					try
					{
						this.Provider = Global.ProviderTree.Providers[value];
					}
					catch (Exception e)
					{
						Global.Log(this, e, "#Q:Ошибка при поиске провайдера");
					}
				}
				this.prv_id = value;
			}
		}

		public Money ClientAmount
		{
			get 
			{ 
				return this.clientAmount;
			}
			set {this.clientAmount = value;}
		}

		/// <summary>
		/// Computed on the first read while unset: ClientAmount with Provider.Cms applied through
		/// ComissionUp, or a new Money when ClientAmount is null. The result is cached, so a later
		/// ClientAmount change shows only after Amount is set to null.
		/// </summary>
		public Money Amount
		{
			get 
			{ 
				if (this.amount == null)
				{
					if (this.ClientAmount == null)
					{
						this.amount = new Money();
					}
					else
					{
						this.amount = ClientAmount.ComissionUp(Provider.Cms);
					}
				}
				return amount;
			}
			set {amount = value;}
		}

		public string AccountMasked
		{
			get {return this.accountMasked.Trim();}
			set {this.accountMasked = value;}
		}

		public string Account
		{
			get {return this.account;}
			set {this.account = value;}
		}

		public DateTime PayDate
		{
			get {return this.payDate;}
			set {this.payDate = value;}
		}

        public bool Today
        {
            get
            {
                return PayDate.Date == DateTime.Today;
            }
        }

		public string ResultCode
		{
			get {return this.resultCode;}
			set {this.resultCode = value;}
		}

		/// <summary>
		/// A value set here overrides the lookup; while it is empty after trimming, the text comes
		/// from Global.GetResultValue for ResultCode.
		/// </summary>
		public string ResultValue
		{
			get 
			{
                if (strongResultValue == "")
                    return Global.GetResultValue(ResultCode);
                else
                    return strongResultValue;
			}
            set
            {
                strongResultValue = value.Trim();
            }
		}

		public string Comment
		{
			get {return this.comment.Trim();}
            set {this.comment = value;}
		}

		public string Code
		{
			get {return code;}
			set {this.code = value;}
		}
		
		/// <summary>
		/// ToFileTime counts 100-nanosecond ticks, and dividing by 10,000,000 gives whole seconds,
		/// so the value changes once per second; it is also stored in TransactionID.
		/// </summary>
		public long GenerateTransaction()
		{
			this.transactionID = DateTime.Now.ToFileTime()/10000000;
			return this.transactionID;
		}

		public override string ToString()
		{
			return "{"+Account+" - "+Amount+" - "+this.Provider.ToString()+"}";
		}
	}
}
