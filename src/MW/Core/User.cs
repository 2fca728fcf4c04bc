/*
 * Holds the device user's account state and drives registration, confirmation and balance queries.
 * That state covers login, stored password, serial, PIN, balance and registration stage.
 * Registration goes either by SMS or by an XML request through the Network instance, and each
 * reply or cancel moves UserState and raises UserStateChanged. After a successful request, a
 * MessageInterceptor waits for the confirmation SMS, takes the serial from it and at once sends
 * the acceptance through the channel chosen for registration. Each transition is persisted to
 * auth.dat under the settings path, as plain XML or, with UsePIN, encrypted XML, and Load restores
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;

namespace MW.Core
{
	using Controls;
	using Crypt;
	using Net;
	
	/// <summary>
	/// The network flows in Register, AcceptRegistration and GetBalance follow one pattern: build a
	/// request string, subscribe Finish and Cancel handlers on Network, then Send. Each handler
	/// then either unsubscribes itself or replaces net with a fresh Network, which leaves the old
	/// subscriptions behind on the discarded instance.
	/// </summary>
	public class User : IXmlSerializable, IStorable, IProtocolable
	{
		string login = string.Empty;
		string password = string.Empty;
		string serial = string.Empty;
		Money balance = new Money();
		string pin = "";
		/// <summary>
		/// When true, the Password setter stores the MD5 of the trimmed text instead of the text.
		/// FromXml turns it off so that a stored hash is not hashed a second time.
		/// </summary>
		bool autocryptpass = true;
		bool usePin = false;
		/// <summary>
		/// Same role for PIN; only FromXml turns it off, and only for the length of one assignment.
		/// </summary>
		bool autoCryptPin = true;
		EventHandler userStateChanged;
		string configid = string.Empty;
		/// <summary>
		/// Set by the ConfigID setter only when one non-empty id is replaced by a different
		/// non-empty id; no member of this class clears it.
		/// </summary>
		bool configidchanged = false;
		/// <summary>
		/// True once a serial was taken from an intercepted SMS; reset to false when handling that
		/// SMS throws outside the inner block.
		/// </summary>
		bool serialReceived = false;
		/// <summary>
		/// Remembers the channel chosen in Register, so that OnMessageReceived confirms through the
		/// same channel.
		/// </summary>
		bool registration_via_SMS = false;

		/// <summary>
		/// True while a network registration request is outstanding; HaveAccessToNet skips all its
		/// checks while it is set.
		/// </summary>
		bool registrationWorking = false;
		UserState userstate;
		/// <summary>
		/// Sent as the medved extra in both the registration and the acceptance request.
		/// </summary>
		string owner = "1";

		/// <summary>
		/// Holds a MessageInterceptor, kept as object and cast where used. Each successful
		/// registration request disposes the previous one and creates a new one.
		/// </summary>
		object msgInterceptor;

		/// <summary>
		/// Clear resets the user to NotRegistered first; then the SIM number, if it can be read,
		/// becomes the initial Login.
		/// </summary>
		public User()
		{
 			Clear();
 			TryGetTelephoneNumber();
		}
		
		public String Login
		{
			get
			{
				return login;
			}
			set
			{
				login = value.Trim();
			}
		}

		public String Password
		{
			get
			{
				return password;
			}
			set
			{
				// Trimming happens before hashing, so " pass " and "pass" give the same stored
				// hash.
				if (AutoCryptPass)
					password = Crypt.Crypt.GetMD5(value.Trim());
				else
					password = value.Trim();
			}
		}

		public String Serial
		{
			get
			{
				return serial;
			}
			set
			{
				serial = value.Trim();
			}
		}

		public Money Balance
		{
			get
			{
				return balance;
			}
			set
			{
				balance = value;
			}
		}

		public String PIN
		{
			get
			{
				return pin;
			}
			set
			{
				// Unlike the password, a PIN stored without encryption is not trimmed.
				if (autoCryptPin)
					pin = Crypt.Crypt.GetMD5(value.Trim());
				else
					pin = value;
			}
		}

		public bool UsePIN
		{
			get
			{
				return usePin;
			}
			set
			{
				usePin = value;
			}
		}

		public bool AutoCryptPass
		{
			get
			{
				return autocryptpass;
			}
			set
			{
				autocryptpass = value;
			}
		}

		public UserState UserState
		{
			get
			{
				return userstate;
			}
			set
			{
				userstate = value;
			}
		}


		public string ConfigID
		{
			get
			{
				return configid;
			}
			set
			{
				// Example: "" to "A" leaves the flag false, "A" to "B" sets it, and "B" to ""
				// leaves it unchanged.
				if (configid != value && configid != string.Empty && value != string.Empty)
					configidchanged = true;
				configid = value;
			}
		}

		public bool ConfigIDChanged
		{
			get
			{
				return configidchanged;
			}
		}

		public bool SerialReceived
		{
			get
			{
				return serialReceived;
			}
		}

		/// <summary>
		/// Has side effects: when access is denied, it shows a message and navigates to the
		/// registration or login view before returning false. Checks run in order: not registered,
		/// then waiting for confirmation, then any of Login, Serial or Password empty. A registered
		/// user with all three set gets true.
		/// </summary>
		public bool HaveAccessToNet
		{
			get
			{
				if (!registrationWorking)
				{
					if (UserState == UserState.NotRegistered)
					{
						ScreenManager.ShowMessageBox("Вы не зарегистрированы", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						ScreenManager.GoForward(new mwRegistrationView(this));
						return false;
					}
					else if (UserState == UserState.WaitingRegistration)
					{
						ScreenManager.ShowMessageBox("Вам необходимо подтвердить регистрацию.\n Введите код подтверждения полученный по SMS.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						ScreenManager.GoForward(new mwLoginView(this));
						return false;
					}
					else
						if (Login == "" || Serial == "" || Password == "")
						{
							ScreenManager.ShowMessageBox("Вы не авторизованы", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
							ScreenManager.GoForward(new mwLoginView(this));
							return false;
						}
				}
				return true;
			}
		}

		/// <summary>
		/// Leaves ConfigID, the auto-crypt flags and the event subscribers untouched.
		/// </summary>
		public void Clear()
		{
			login = string.Empty;
			password = string.Empty;
			serial = string.Empty;
			balance = new Money();
			pin = "";
			UsePIN = false;
			userstate = UserState.NotRegistered;
		}

		void TryGetTelephoneNumber()
		{
			// Try initialize login with telephone number
			try
			{
				// Any failure reading the SIM, including a SIM with no own numbers, is swallowed
				// and leaves Login as it was.
				OpenNETCF.Phone.Sim.Sim current = new OpenNETCF.Phone.Sim.Sim();
				string number = current.OwnNumbers[0].Address;
				if (number.Length < 10)
					return;

				// Keeps the last 10 characters, so a 12-character number drops its first two.
				Login = number.Substring(number.Length - 10);
			}
			catch
			{
			}
		}

 		public event EventHandler UserStateChanged
 		{
			// Synchronized locks the instance for add and remove, so concurrent subscriptions
			// cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
 			add 
 			{
 				userStateChanged += value;
 			}
			[MethodImpl(MethodImplOptions.Synchronized)]
 			remove
 			{
				userStateChanged -= value;
 			}
 		}

		public bool CheckPwdRate(string pwd)
		{
			// Uses a threshold of 50 on the 0..100 PasswordRate score; for example, "abc123"
			// scores 33 and is rejected.
			if (PasswordRate(pwd) < 50)
                    return false;
			else
				return true;	
		}

		public void Register(bool viaSMS)
		{
			// The channel flag is stored before dispatch because the SMS handler reads it later to
			// pick the acceptance channel.
			registration_via_SMS = viaSMS;
			if(viaSMS)
				RegisterViaSMS();
			else
				Register();
		}

 		void RegisterViaSMS()
		{
			//Формат: "MR<login>P:<password>"
			//где: login – номер телефона пользователя; password – пароль.
			StringBuilder MR = new StringBuilder();
			// Password here is whatever the property holds, which is the MD5 hash if AutoCryptPass
			// was on when it was set.
			MR.Append("MR" + Login + "P:" + Password);

			// Becomes 0 only when SendMessage returned without throwing; the finally block
			// branches on it.
			int SmsStatus = -1;
			try
			{
				OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
				OpenNETCF.Phone.Sms.SmsAddress destaddress = new OpenNETCF.Phone.Sms.SmsAddress("+79990000000");
				destaddress.Type = OpenNETCF.Phone.AddressType.International;
				sms.SendMessage(destaddress, MR.ToString());
				SmsStatus = 0;
			}
			catch
			{
				SmsStatus = -1;
			}
			finally
			{
				if (SmsStatus == 0)
				{
					try
					{
						try
						{
							// The old interceptor is disposed first, so only one instance raises
							// MessageReceived for the confirmation SMS.
							if (msgInterceptor != null)
								((MessageInterceptor)msgInterceptor).Dispose();
							msgInterceptor = new Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor();
							((Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor)msgInterceptor).MessageReceived += new Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptorEventHandler(OnMessageReceived);
						}
						catch
						{
						}
					}
					catch
					{
						///Просто тихо гасим любую ошибку
					}
					finally
					{
						// Runs even if creating the interceptor failed, so the user is still told
						// to wait and the state still advances to WaitingRegistration and is
						// saved.
						ScreenManager.ShowMessageBox("SMS отправлена!\nДождитесь SMS с кодом подтверждения", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						UserState = UserState.WaitingRegistration;
						Save();
						if(userStateChanged!=null)
							userStateChanged(this, EventArgs.Empty);
					}
				}
				else
				{
					// A send failure rolls the state back to NotRegistered and persists that.
					ScreenManager.ShowMessageBox("Невозможно отправить SMS!", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					UserState = UserState.NotRegistered;
					Save();
					if(userStateChanged!=null)
						userStateChanged(this, EventArgs.Empty);
				}
			}
		}

		void Register()
		{
			StringBuilder reg = new StringBuilder();
			reg.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			reg.Append("<request>");
			reg.Append("  <protocol-version>4.00</protocol-version>");
			// Request type 20 serves both registration and acceptance; forAccept 0 marks this as
			// the first step.
			reg.Append("  <request-type>20</request-type>");
			// With AutoCryptPass on, the property already holds the hash, so it goes unescaped as
			// password-md5; otherwise the raw text is escaped for XML.
			if (AutoCryptPass)
				reg.Append("  <extra name=\"password-md5\">" + Password + "</extra>");
			else
				reg.Append("  <extra name=\"password\">" + SecurityElement.Escape(Password) + "</extra>");
			reg.Append("  <extra name=\"phone\">" + SecurityElement.Escape(Login) + "</extra>");
			reg.Append("  <extra name=\"medved\">" + owner + "</extra>");
			reg.Append("  <extra name=\"forAccept\">0</extra>");
			reg.Append("</request>");

			// Set before Send, so HaveAccessToNet stops redirecting while the request is in
			// flight.
			registrationWorking = true;
			// AutoCrypt is turned off for both registration requests and turned on in GetBalance.
			Network.AutoCrypt = false;
			Network.Request = reg.ToString();
			
			// These handlers go onto the current net; the completion handlers replace net
			// afterwards, so the subscriptions are not carried to the next request.
			Network.Finish += OnFinishRegister;
			Network.Cancel += OnCancelRegister;
			Network.Send();
		}

		void OnCancelRegister(Object sender, EventArgs e)
		{
			 // The new Network discards the instance that carries this flow's handlers.
			 net = new Network();
			 registrationWorking = false;
			 UserState = UserState.NotRegistered;
                    Save();
                    if (userStateChanged != null)
	             	   userStateChanged(this, e);
		}

		void OnFinishRegister(Object sender, EventArgs e)
		{
			// A negative ResultCode skips parsing Response: the error is reported and registration
			// is reset and saved.
			if (Network.ResultCode < 0)
			{
				Global.HandleError(Network.ResultCode);
				net = new Network();
				registrationWorking = false;
				UserState = UserState.NotRegistered;
				Save();
				if (userStateChanged != null)
					userStateChanged(this, e);

				return;
			}					

			// Expects Response to begin with response and then result-code. The parsed code
			// overwrites Network.ResultCode, so later readers see the server's code.
			XmlTextReader Reader = new XmlTextReader(new System.IO.StringReader(Network.Response));

			try
			{
				Reader.ReadStartElement("response");
				Reader.ReadStartElement("result-code");
				Network.ResultCode = int.Parse(Reader.ReadString());
				
				// HandleError is called for every parsed code, including 0.
				Global.HandleError(Network.ResultCode);

				switch (Network.ResultCode)
				{
					// On success, the handler starts listening for the SMS that carries the
					// confirmation code.
					case 0:
						{
							try
							{
								try
								{
									if (msgInterceptor != null)
										((MessageInterceptor)msgInterceptor).Dispose();
									msgInterceptor = new Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor();
									((Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor)msgInterceptor).MessageReceived += new Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptorEventHandler(OnMessageReceived);
								}
								catch
								{
								}
							}
							catch
							{
								///Просто тихо гасим любую ошибку
							}
							finally
							{
						ScreenManager.ShowMessageBox("Дождитесь SMS с кодом подтверждения", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
								// From here on, Password assignments store text as given;
								// OnFinishAcceptRegistration turns hashing back on.
								AutoCryptPass = false;
								UserState = UserState.WaitingRegistration;
						if (userStateChanged != null)
							userStateChanged(this, e);
							}
						break;
					}
					// Code 317 moves to WaitingRegistration like code 0, but starts no SMS
					// interceptor and shows no message.
					case 317:
					{
						AutoCryptPass = false;
						UserState = UserState.WaitingRegistration;
						if (userStateChanged != null)
							userStateChanged(this, e);
						break;
					}
					// Any other non-negative code resets the state to NotRegistered.
					default:
					{
						UserState = UserState.NotRegistered;
						if (userStateChanged != null)
							userStateChanged(this, e);
						break;
					}
				}
			}
			catch (Exception r)
			{
				// Parse failures, such as a response that does not start with response, count as a
				// failed registration.
				Global.Log(this, r, "Регистрация: ошибка при чтении ответа с сервера");
				UserState = UserState.NotRegistered;
				if(userStateChanged!=null)
					userStateChanged(this, e);
			}
			finally
			{
				// Runs on every path after the negative-code check, so the busy flag is cleared,
				// the handler-carrying Network is dropped and the state is saved once.
				registrationWorking = false;
				net = new Network();
				Save();
			}
		}


		/// <summary>
		/// Only messages from the expected sender are acted on. Any other message returns before
		/// the cleanup block, so the interceptor stays subscribed and keeps listening.
		/// </summary>
		void OnMessageReceived(object sender, MessageInterceptorEventArgs e)
		{
			try
			{
				// If the message is not an SmsMessage, sms is null and the dereference below
				// throws into the outer catch.
				SmsMessage sms = e.Message as SmsMessage;
				
				// The sender matches when its address equals the short name case-insensitively or
				// ends with the given digits.
				if (sms.From.Address.ToLower() != "mobw" && !sms.From.Address.EndsWith("4950000000"))
					return;
				
				///Т.е. если отправитель сообщения проверен.
				try
				{
					// This block is always followed by unsubscribing and disposing the
					// interceptor, so after one message from the expected sender no further
					// messages are handled, even if reading the body throws.
					UserState = UserState.WaitingRegistration;
					// Takes everything from two characters after the first '='. For the body
					// "code= 1234", '=' is at index 4, the substring starts at 6 and yields
					// "1234". A body without '=' gives IndexOf -1, so the substring starts at
					// index 1.
					Serial = sms.Body.Substring(sms.Body.IndexOf('=') + 2).Trim();
					serialReceived = true;
					
					string autoacceptmessagetext = "";
					if (registration_via_SMS)
						autoacceptmessagetext = "Сейчас будет отправлена SMS для подтверждения Вашей регистрации!";
					
					ScreenManager.ShowMessageBox("Ваш код подтверждения " + serial + " получен!\n" + autoacceptmessagetext, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					Save();
					// Confirmation goes out immediately through the channel chosen in Register.
					AcceptRegistration(registration_via_SMS);
				}
				catch
				{
				}
				finally
				{
					((MessageInterceptor)msgInterceptor).MessageReceived -= new MessageInterceptorEventHandler(OnMessageReceived);					
					((MessageInterceptor)msgInterceptor).Dispose();
				}
			}
			catch
			{
				// Reached when the sender check or the cleanup throws; the serial flag is reset
				// and saved.
				serialReceived = false;
				Save();
			}
		}

		public void AcceptRegistration(bool viaSMS)
		{
			if (viaSMS)
				AcceptRegistrationViaSMS();
			else
				AcceptRegistration();
		}

		void AcceptRegistration()
		{
			StringBuilder reg = new StringBuilder();
			reg.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			reg.Append("<request>");
			reg.Append("  <protocol-version>4.00</protocol-version>");
			reg.Append("  <request-type>20</request-type>");
			// Unlike Register, the password always goes as the escaped password extra, together
			// with forAccept 1 and the serial received by SMS as acceptCode.
			reg.Append("  <extra name=\"password\">" + SecurityElement.Escape(Password) + "</extra>");
			reg.Append("  <extra name=\"phone\">" + SecurityElement.Escape(Login) + "</extra>");
			reg.Append("  <extra name=\"forAccept\">1</extra>");
			reg.Append("  <extra name=\"medved\">" + owner + "</extra>");
			reg.Append("  <extra name=\"acceptCode\">" + Serial + "</extra>");
			reg.Append("</request>");

			registrationWorking = true;
			Network.AutoCrypt = false;
			Network.Request = reg.ToString();

			// The completion handlers replace net when they finish, as in Register.
			Network.Finish += OnFinishAcceptRegistration;
			Network.Cancel += OnCancelAcceptRegistration;
			Network.Send();
			registrationWorking = false;
		}

		void AcceptRegistrationViaSMS()
		{
			StringBuilder IsRegistrationAccepted = new StringBuilder();
			// Uses the same SMS format as registration, with the received code appended after C:.
			IsRegistrationAccepted.Append("MR" + Login + "P:" + Password + "C:" + Serial);

			int SmsStatus = -1;
			try
			{
				OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms(OpenNETCF.Phone.Sms.SmsMode.Send);
				OpenNETCF.Phone.Sms.SmsAddress destaddress = new OpenNETCF.Phone.Sms.SmsAddress("+79990000000");
				destaddress.Type = OpenNETCF.Phone.AddressType.International;
				sms.SendMessage(destaddress, IsRegistrationAccepted.ToString());
				SmsStatus = 0;
				// On a successful send, subscribers see two changes: WaitingRegistration here,
				// then Registered from the finally block.
				UserState = UserState.WaitingRegistration;
						if (userStateChanged != null)
							userStateChanged(this, EventArgs.Empty);
			}
			catch
			{
				SmsStatus = -1;
			}
			finally
			{
				if (SmsStatus == -1) //Ошибка! Не удалось отправить SMS
				{
					ScreenManager.ShowMessageBox("Невозможно отправить SMS!", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					UserState = UserState.NotRegistered;
					Save();
					if(userStateChanged!=null)
						userStateChanged(this, EventArgs.Empty);
				}
				else
				{
					ScreenManager.ShowMessageBox("SMS отправлена!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					// Turning hashing on before reassigning the field stores the MD5 of the
					// field's current value.
					AutoCryptPass = true;
					Password = password;
					UserState = UserState.Registered;
					Save();
					if(userStateChanged!=null)
						userStateChanged(this, EventArgs.Empty);
				}
			}
		}

		void OnCancelAcceptRegistration(Object sender, EventArgs e)
		{
			net = new Network();

			// Cancelling acceptance keeps WaitingRegistration, so the user can retry with the same
			// code.
			UserState = UserState.WaitingRegistration;
			Save();
			if (userStateChanged != null)
				userStateChanged(this, e);
		}

		void OnFinishAcceptRegistration(Object sender, EventArgs e)
		{
			if (Network.ResultCode < 0)
			{
				// Only Finish is unsubscribed here; the Cancel handler stays on this Network
				// instance.
				Network.Finish -= OnFinishAcceptRegistration;
				Global.HandleError(Network.ResultCode);
				UserState = UserState.WaitingRegistration;
				Save();
				if (userStateChanged != null)
					userStateChanged(this, e);
                      return;
			}

			XmlTextReader Reader = new XmlTextReader(new System.IO.StringReader(Network.Response));

			try
			{
				Reader.ReadStartElement("response");
				Reader.ReadStartElement("result-code");
				Network.ResultCode = int.Parse(Reader.ReadString());
				Global.HandleError(Network.ResultCode);

				// Only code 0 completes registration; any other code keeps WaitingRegistration.
				switch (Network.ResultCode)
				{
					case 0:
						{
					ScreenManager.ShowMessageBox("Поздравляем!\nВы успешно зарегистрированы в системе!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
							UserState = UserState.Registered;
							AutoCryptPass = true;
							Password = password; //назначение заново автоматически перекодирует пароль внутренним кодом.
							if (userStateChanged != null)
								userStateChanged(this, e);
							break;
						}
					default:
						{
							UserState = UserState.WaitingRegistration;
							if (userStateChanged != null)
								userStateChanged(this, e);
                              break;
						}
				}
			}
			catch (Exception r)
			{
				Global.Log(this, r, "Подтверждение регистрации: ошибка при чтении ответа с сервера");
				UserState = UserState.WaitingRegistration;
				if (userStateChanged != null)
					userStateChanged(this, e);
			}
			finally
			{
				net = new Network();
				Save();
			}
		}

		/// <summary>
		/// Uses protocol 3.00 with request type 3 and reads credentials from Global.User rather
		/// than from this instance. The tpin extra is added only when the current pay system has
		/// one.
		/// </summary>
		public void GetBalance()
		{
			StringBuilder req = new StringBuilder();
			req.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			req.Append("  <request>");
			req.Append("   <protocol-version>3.00</protocol-version>");
			req.Append("   <request-type>3</request-type>");
			req.Append("<from>");
			req.Append("  <service-id>" + Global.PaySystems.Current.ID + "</service-id>");
			req.Append("  <account-number>0</account-number>");
			req.Append("</from>");
			req.Append("<to>");
			req.Append("  <service-id>0</service-id>");
			req.Append("  <account-number>0</account-number>");
			req.Append("</to>");
			
			req.Append("  <terminal-id>"+Global.User.Login+"</terminal-id>");
			req.Append("  <extra name=\"serial\">" + Global.User.Serial + "</extra>");
			req.Append("  <extra name=\"login-id\">" + Global.User.Login + "</extra>");
			req.Append("  <extra name=\"password-md5\">" + Global.User.Password + "</extra>");
			req.Append("  <extra name=\"client-software\">" + Global.FullVersion + "</extra>");
			if (Global.PaySystems.Current.TPin != string.Empty)
				req.Append("  <extra name=\"tpin\">" + Global.PaySystems.Current.TPin + "</extra>");
			req.Append("</request>");

			// A fresh Network is created before subscribing, so handlers left by earlier flows are
			// not attached.
			net = new Network();
			Network.AutoCrypt = true;
			Network.Request = req.ToString();
			Network.Finish += OnFinishBalance;
			Network.Cancel += OnCancelBalance;
			Network.Send();
		}

		void OnFinishBalance(object sender, EventArgs e)
		{
			if (Network.ResultCode < 0)
			{
				Network.Finish -= OnFinishBalance;
				Global.HandleError(Network.ResultCode);
				return;
			}			

			XmlTextReader Reader = new XmlTextReader(new System.IO.StringReader(Network.Response));
			Reader.WhitespaceHandling = WhitespaceHandling.None;
			Reader.Normalization = true;

			try
			{
				// Expects result-code as the first child of response. ReadString reads its text
				// and ReadEndElement consumes its closing tag, leaving the reader on the next
				// element, whose name attribute must be BALANCE.
				Reader.ReadStartElement("response");
				Network.ResultCode = int.Parse(Reader.ReadString());
				Reader.ReadEndElement();
				
				switch (Network.ResultCode)
				{
					case 0:
						{
							// If the next element is not BALANCE, nothing is shown and Balance
							// keeps its old value.
							if (Reader.GetAttribute("name") == "BALANCE")
							{								
								Balance = Money.Parse(Reader.ReadString());
								ScreenManager.ShowMessageBox("Ваш баланс: \r\n" + Balance.Rub.ToString()+" руб. "+Balance.Cop.ToString()+" коп.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
								ScreenManager.GetCurrentScreenItem().GetControl().Focus();
							}
							break;
						}
					default:
						Global.HandleError(Network.ResultCode);
						break;
				}

			}
			catch (Exception r)
			{
				Global.Log(this, r, "Получение баланса: Ошибка при обработке ответа с сервера");
			}
			finally
			{
				// Finish is removed on every parse path; the Cancel subscription and net itself
				// are kept.
				Network.Finish -= OnFinishBalance;
			}
		}

		void OnCancelBalance(object sender, EventArgs e)
		{
			// Replacing net drops the Finish and Cancel handlers attached by GetBalance.
			net = new Network();
		}

		/// <summary>
		/// Starts at 100, subtracts penalties, then clamps the result to 0..100. Worked example
		/// "12345678": length 8 costs nothing, giving 100. Digits equal their upper and lower
		/// forms, so -10 gives 90. Eight distinct characters halve to 4, and 60/4 = 15 gives 75.
		/// Five empty categories at 3 each give 60. Digits only costs 40, ending at 20.
		/// </summary>
		private int PasswordRate(string str)
		{
			char[] uchars = new char[100];
			int[] ucount = new int[100];
			int[] cats = new int[100];
			int k = 100;			// пароль на 100%, потом вычитываем проценты ...
			int len = 0;
			int i, j;
			int digits;
			int nil, i_a;
			char c_a;

			len = str.Length;
			if (len == 0) k = 0;
			else
			{
				// The integer length penalty is 100 - len*100/8: length 6 costs 25 and length 8
				// costs 0. Longer strings add points back, for example length 16 adds 100, which
				// the final clamp caps.
				k -= 100 - (len * 100 / (8));							// процент за длину
				// A string with no letters also equals both its upper and lower forms, so it takes
				// this penalty too.
				if ((str.ToUpper() == str) | (str.ToLower() == (str)))
					k -= 10;											// вычитываем если все буквы в одном регистре
				for (j = 0; j < 6; j++) cats[j] = 0;

				nil = 0;
				for (i = 0; i < len; i++)
				{
					c_a = str[i];
					i_a = (int)str[i];
					// Categories are contiguous code-point ranges; letters outside these five
					// ranges, such as accented letters, count as special characters.
					if (i_a >= (int)'a' & i_a <= ((int)'z'))
						cats[0]++;											// считаем коле-во маленьких англ букв
					else
						if (i_a >= (int)'A' & i_a <= ((int)'Z'))
							cats[1]++; 											// считаем коле-во больших англ букв
						else
							if (i_a >= (int)'0' & i_a <= ((int)'9'))
								cats[2]++; 										//считаем количество цифр
							else
								if (i_a >= (int)'а' & i_a <= ((int)'я'))
									cats[3]++; 											// считаем коле-во маленьких рус букв
								else
									if (i_a >= (int)'А' & i_a <= ((int)'Я'))
										cats[4]++; 											// считаем коле-во больших рус букв
									else
										cats[5]++; 											// спец символы

					// uchars and ucount list the distinct characters in first-seen order with
					// their repeat counts, and nil is how many there are.
					for (j = 0; j < nil; j++)
					{
						if (uchars[j] == c_a)
						{
							ucount[j]++;
							c_a = ' ';
							break;
						}
					}
					if (c_a != ' ')
					{
						uchars[nil] = c_a;
						ucount[nil] = 1;
						nil++;
					}
				}// end for symb

				// Half the distinct count divides 60: one distinct character (nil 0 becomes 1)
				// costs 60, six cost 20, and twelve cost 10.
				nil = nil / 2;
				if (nil == 0) nil = 1;
				k -= 60 / nil;										// вычитаем проценты за большую повторяемость символов

				// digits ends at 1 only when the password has digits and no character from any
				// other category.
				if (cats[2] > 0) digits = 1; else digits = 0;					// проверяем есть ли цифры
				nil = 0;
				for (j = 0; j < 6; j++)
					if (cats[j] == 0)
						k -= 3;											// вычитываем проценты 3%  - если нет какого-либо класса симв
					else
						if (j != 2) digits = 0;
				k -= 40 * digits;									// если в пароле только цифры - вычитывем 40%
			}// end not null

			// ограничиваем 0 ... 100
			if (k < 0) k = 0;
			if (k > 100) k = 100;

			return k;
		}

		public String StoreFileName
		{
			get
			{
				// Lives in the settings folder and is shared by Save and Load.
				return MW.Core.Global.SettingsPath + "\\auth.dat";
			}
		}

		public void Save()
		{
			// Nothing is written while Login, Password, Serial and ConfigID are all empty, so a
			// cleared user leaves an existing file as it is.
			if (Login == "" && Password == "" && Serial == "" && ConfigID == "")
				return;
			StringBuilder sb = null;
			XmlTextWriter Writer = null;
			System.IO.FileStream f = null;
			System.IO.StreamWriter w = null;
			try
			{
				sb = new StringBuilder();
				Writer = new XmlTextWriter(new System.IO.StringWriter(sb));
				Writer.Formatting = Formatting.Indented;
				Writer.Indentation = 4;
				ToXml(Writer);
				// With UsePIN, the whole XML is replaced by its encryption under CreateKey; Load
				// tells the two forms apart by whether the text starts with '<'.
				if (UsePIN)
				{
					string s = sb.ToString();
					sb.Remove(0, sb.Length);
					sb.Append(Crypt.Crypt.Encrypt(Crypt.Crypt.CreateKey(), s));
				}
				// FileMode.Create truncates an existing file before writing.
				f = new System.IO.FileStream(StoreFileName, System.IO.FileMode.Create);
				if (f.CanWrite)
				{
					w = new System.IO.StreamWriter(f);
					w.Write(sb.ToString());
					w.Flush();
				}
			}
			catch (Exception r)
			{
				Global.Log(this, r, "Ошибка при сохранении конфигурации пользователя");
			}
			finally
			{
				if (w != null)
					w.Close();
				if (f != null)
					f.Close();
				if (Writer != null)
					Writer.Close();
			}
		}

		public void Load()
		{
			// Without a stored file, only the SIM number and the NotRegistered state are set;
			// Clear is not called on this path, so other fields keep their values.
			if (!System.IO.File.Exists(StoreFileName))
			{
        TryGetTelephoneNumber();
			UserState = UserState.NotRegistered;
				return;
			}
			Clear();

			System.IO.StreamReader sr = null;
			XmlTextReader r = null;
			try
			{
				sr = new System.IO.StreamReader(StoreFileName);
				string s = sr.ReadToEnd();
				// Plain XML starts with '<'; anything else is decrypted, and NUL padding is
				// removed before parsing.
				if (!s.StartsWith("<"))
				{
					s = Crypt.Crypt.Decrypt(Crypt.Crypt.CreateKey(), s);
					s = s.Replace("\0", "");
				}

				r = new XmlTextReader(new System.IO.StringReader(s));
				r.WhitespaceHandling = WhitespaceHandling.None;
				r.Normalization = true;

				FromXml(r);
			}
			catch (Exception re)
			{
				Global.Log(this, re, "Ошибка при загрузке конфигурации пользователя");
				// A corrupt or undecryptable file leaves the user cleared rather than half-loaded.
				Clear();
			}
			finally
			{
				if (r != null)
					r.Close();
				if (sr != null)
					sr.Close();
			}
		}

		#region IProtocolable Members

		/// <summary>
		/// Writes values as held, so Password and PIN go out in their stored, possibly hashed,
		/// form; FromXml therefore reads them with hashing off.
		/// </summary>
		public void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("Auth");

			writer.WriteStartElement("Login");
			writer.WriteString(Login);
			writer.WriteEndElement();

			writer.WriteStartElement("Password");
			writer.WriteString(Password);
			writer.WriteEndElement();

			writer.WriteStartElement("PIN");
			writer.WriteString(PIN);
			writer.WriteEndElement();

			writer.WriteStartElement("serial");
			writer.WriteString(Serial);
			writer.WriteEndElement();

			writer.WriteStartElement("usepin");
			writer.WriteString(UsePIN.ToString());
			writer.WriteEndElement();

			// The stage maps to foraccept text: NotRegistered to empty, WaitingRegistration to
			// "0", Registered to "1".
			string str = "";
			switch (this.UserState)
			{
				case UserState.NotRegistered:
					str = "";
					break;
				case UserState.WaitingRegistration:
					str = "0";
					break;
				case UserState.Registered:
					str = "1";
					break;
			}
			writer.WriteStartElement("foraccept");
			writer.WriteString(str);
			writer.WriteEndElement();

			writer.WriteStartElement("config-id");
			writer.WriteString(ConfigID);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}


		/// <summary>
		/// Scans every node and matches elements by name wherever they appear, so neither order nor
		/// nesting under Auth is checked; missing elements leave current values.
		/// </summary>
		public void FromXml(XmlTextReader reader)
		{
			while (reader.Read())
			{
				if (reader.Name == "Login" && reader.NodeType == XmlNodeType.Element)
					Login = reader.ReadString();
				if (reader.Name == "Password" && reader.NodeType == XmlNodeType.Element)
				{
					// Hashing stays off after loading, so later Password assignments store text
					// unhashed until something turns AutoCryptPass on.
					AutoCryptPass = false;
					Password = reader.ReadString();
				}
				if (reader.Name == "PIN" && reader.NodeType == XmlNodeType.Element)
				{
					autoCryptPin = false;
					PIN = reader.ReadString();
					autoCryptPin = true;
				}
				if (reader.Name == "serial" && reader.NodeType == XmlNodeType.Element)
					Serial = reader.ReadString();
				if (reader.Name == "usepin" && reader.NodeType == XmlNodeType.Element)
					UsePIN = bool.Parse(reader.ReadString());
				if (reader.Name == "foraccept" && reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.ReadString())
					{
						case "":
							this.UserState = MW.Core.UserState.NotRegistered;
							break;
						case "0":
							this.UserState = MW.Core.UserState.WaitingRegistration;
							break;
						case "1":
							this.UserState = MW.Core.UserState.Registered;
							break;
						// Unknown stage text falls back to NotRegistered.
						default:
							this.UserState = MW.Core.UserState.NotRegistered;
							break;
					}

				}
				if (reader.Name == "config-id" && reader.NodeType == XmlNodeType.Element)
					ConfigID = reader.ReadString();
			}
		}

		#endregion IProtocolable Members

		/// <summary>
		/// Replaced by a new instance after each flow, so a reference taken from Network earlier
		/// may point to a discarded instance.
		/// </summary>
		Network net = new Network();

		public Network Network
		{
			get
			{
				return net;
			}
		}

		public override string ToString()
		{
			return "Login: " + Login;
		}
	}
}
