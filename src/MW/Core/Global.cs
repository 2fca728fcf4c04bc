/*
 * Starts the application and acts as its shared static hub. Main calls InitCore, which loads every
 * module's settings, reads the device ID, gives the main form to ScreenManager, opens the first
 * screens and then runs the message loop until the form closes. The User, Network, address book,
 * provider tree, payment, bill and pay-system objects are all reached through this class, and
 * LoadSettings, SaveSettings and ClearSettings act on them in fixed orders. The class also appends
 * reports to mwlog.txt, maps server result codes to Russian messages, and reacts to some codes by
 * changing screens or the user's state.
 */
using System;
using System.Windows.Forms;
using MW.Controls;
using MW.Core.Net;
using System.Net;
using MW.Core.Crypt;
using System.Collections;
using System.Drawing;

namespace MW.Core
{
	/// <summary>
	/// Enter point - Main method. It initialize core application and open main screen.
	/// All public settings stores in public static properties of this class. 
	/// They are available globaly.
	/// </summary>
	public class Global
	{
        /// <summary>
        /// Пользовательский ввод и запрос на отправку запроса на сервер
        /// </summary>
        private static FInputPIN inputPin;

        /// <summary>
        /// Set in InitCore from Utils.GetDeviceID, or to an empty string if that call throws, so
        /// startup never fails on it.
        /// </summary>
        public static string IMEI;

        #region ProgramStarting

        public static bool mChatWorking = false;
        public static bool mChatStarted = false;

        /// <summary>
        /// The entry point of the program, where the program control starts and ends.
        /// </summary>
        [MTAThread]
		public static void Main()
		{
            // Because InitCore also runs the message loop, this catch covers errors from both
            // startup and the running application. An ObjectDisposedException is dropped silently;
            // any other exception is logged and reported with the log file's path.
            try
            {

				InitCore();

            }
            catch (ObjectDisposedException) { 
            
            }
            catch (Exception xe)
            {
                Log(null, xe, "Fatal Error");
                ScreenManager.ShowMessageBox("Во время работы приложения произошла ошибка\nСоздан отчет: " + Global.AppPath + "\\mwlog.txt", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            
        }

        public static void InitCore()
		{
			// Settings are loaded before any screen exists, so InitFirstScreen can read
			// User.UserState and User.UsePIN from the stored data.
			LoadSettings();
			try
			{
				IMEI = Utils.GetDeviceID();
			}
			catch
			{
				IMEI = "";
			}
			Form main= new mwForm();

			// ScreenManager must hold the main form before InitFirstScreen calls GoForward.
			ScreenManager.Init(main);            

			InitFirstScreen();

			// Blocks until the main form closes or ExitApp calls Application.Exit.
			System.Windows.Forms.Application.Run(ScreenManager.MainForm);
		}

		// Start main screen
		private static mwSplash splash= new mwSplash();

		/// <summary>
		/// Controlling initialize first screen.
		/// </summary>
		private static void InitFirstScreen()
		{
            // The main menu is opened first in every case, and any screen chosen below is opened
            // after it.
            ScreenManager.GoForward(new mwMenuMain());

			// This is true only on PocketPC with a marker file present and no advanced file. In
			// that case only the update asker is opened, and both the user-state screens and the
			// 495 warning are skipped.
			if(CheckForAdvanced())
			{
				ScreenManager.GoForward(new mwUpdateAskerView());
				return;
			}

			switch (User.UserState)
			{
                case UserState.NotRegistered:
                    ScreenManager.GoForward(new mwWelcomeView()); break;

                case UserState.Registered:
                    // A registered user with a PIN gets the PIN screen. Without a PIN, a
                    // smartphone with Network.autoUpdate set runs an update flagged as a startup
                    // update. Otherwise only the main menu is open.
                    if (User.UsePIN)
                    {
                        ScreenManager.GoForward(new FInputPIN());
                    }
                    else if (Device.Platform == Device.PlatformType.Smartphone && Network.autoUpdate) 
                    {
                        updater.atStartup = true;
                        updater.Update(false);
                    }
                    break;

                case UserState.WaitingRegistration:
                    ScreenManager.GoForward(new mwLoginView(User)); break;
			}

            // Runs for every user state, e.g. a login of 4951234567 gets the re-registration
            // advice, while 9851234567 does not.
            if(User.Login.StartsWith("495"))
            {
                ScreenManager.ShowMessageBox(warn495msgre , "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
		}

		/// <summary>
		/// Exit this application.
		/// </summary>
		/// <param name="saveSettings">Save all settings.</param>
		public static void ExitApp(bool saveSettings)
		{
			DialogResult t;
			// Nothing is saved or closed unless the user answers Yes.
			t = ScreenManager.ShowMessageBox("Выйти из приложения?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (t != DialogResult.Yes)
				return;
			if(saveSettings)
				SaveSettings();
			// Errors while closing the form are ignored, so Application.Exit still runs.
			try
			{
                ScreenManager.MainForm.Close();
			}
			catch{}
			System.Windows.Forms.Application.Exit();
		}
		#endregion

		/// <summary>
		/// True only on PocketPC. This selects the cab download URL and is the first test in
		/// CheckForAdvanced.
		/// </summary>
		public static bool I_am_advanced
		{
			get { return Device.Platform == Device.PlatformType.PocketPC; }
		}

		public static void LoadSettings()
		{
            // One-time move into the Settings folder. When the folder is missing it is created and
            // each *.dat file in the application folder is moved into it, e.g. AppPath\a.dat
            // becomes AppPath\Settings\a.dat. Errors here are ignored so the module loads below
            // still run.
            try
            {
                if (!System.IO.Directory.Exists(AppPath + "\\Settings"))
                {
                    System.IO.Directory.CreateDirectory(AppPath+"\\Settings");
                    string[] files= System.IO.Directory.GetFiles(AppPath,"*.dat");
                    foreach (string path in files)
                    {
                        string fn= System.IO.Path.GetFileName(path);
                        string newpath = AppPath + "\\Settings\\" + fn;
                        System.IO.File.Move(path, newpath);
                    }
                }
            }
            catch (Exception e) { }

			// Modules load in the order User, ProviderTree, Payments, AddressBook, Network. The
			// first one that throws stops the rest from loading, and the error is logged. The
			// finally block always restores the default cursor.
			try
			{
				Cursor.Show();
				Cursor.Current = Cursors.WaitCursor;				
				User.Load();
				ProviderTree.Load();
				Payments.Load();
                AddressBook.Items.Load();
                Network.Load();
			}
            catch (Exception ex)
            {
                Global.Log(null, ex, "Ошибка при загрузке одного из модулей");
            }
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		public static void SaveSettings()
		{
			// Saves the same five modules as LoadSettings, with Payments before ProviderTree. A
			// failure skips every later save and is logged.
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				User.Save();
				Payments.Save();
				ProviderTree.Save();
                AddressBook.Items.Save();
                Network.Save();
			}
			catch(Exception e)
			{
				Cursor.Current = Cursors.Default;
                Log(null, e, "Ошибка при сохранении конфигурации");
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

        /// <summary>
        /// Destroy all setting. After that action core will initialize like first startup.
        /// </summary>
        public static void ClearSettings()
        {
            // After confirmation, each module's in-memory data is cleared and its store file is
            // deleted, so the next LoadSettings behaves like a first start. PaySystems is cleared
            // here as well, although LoadSettings and SaveSettings do not touch it.
            DialogResult t;
            t = ScreenManager.ShowMessageBox("Вы действительно хотите сбросить все настройки?",
                "Внимание",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (t != DialogResult.Yes)
                return;
            User.Clear();
            ProviderTree.Providers.Clear();
            Payments.Clear();
            PaySystems.Clear();   
            Network.ClearCounters();
            AddressBook.Items.Clear();

            System.IO.File.Delete(User.StoreFileName);
            System.IO.File.Delete(ProviderTree.StoreFileName);
            System.IO.File.Delete(Payments.StoreFileName);
            System.IO.File.Delete(PaySystems.StoreFileName);
            System.IO.File.Delete(Network.StoreFileName);
            System.IO.File.Delete(AddressBook.Items.StoreFileName);
        }

		#region Update

		/// <summary>
		/// Chooses the download address for the update cab by platform, using I_am_advanced.
		/// </summary>
		public static string CabFileURL
		{
			get
			{
				if (I_am_advanced)
					return "http://www.wallet-updates.example/cab/pda/mw.cab";
				else
					return "http://www.wallet-updates.example/cab/mw.cab";
			}
		}

		public static string CabFile
		{
			get
			{
				if (I_am_advanced)
					return Global.AppPath + "\\mw.cab";
				else
                    return Global.AppPath + "\\mw.cab";
			}			  
		}

        /// <summary>
        /// The one Updater shared by UpdateApplication and startup. InitFirstScreen sets atStartup
        /// before it calls Update.
        /// </summary>
        public static Updater updater = new Updater();

		public static void UpdateApplication(bool immediately)
		{
			updater.Update(immediately);
		}

		/// <summary>
		/// Check current status for advanced and downloading from official
		/// source client of free version.
		/// </summary>
		public static bool CheckForAdvanced()
		{
			// Always false except on PocketPC. There, an existing marker file is deleted whenever
			// it is found, so a given marker can give true only once, and only while no advanced
			// file exists. For example, with the marker present and no advanced file, the marker
			// is deleted and true is returned; the next start returns false.
			if(!I_am_advanced)
				return false;
            if(System.IO.File.Exists(Global.AppPath+"\\marker"))
			{
                System.IO.File.Delete(Global.AppPath + "\\marker");
                if (!System.IO.File.Exists(Global.AppPath + "\\advanced"))
					return true;
			}
			return false;
		}

		public static void Log(string note)
		{
            // Notes starting with #Q: are not written. Each entry is a blank line, the bracketed
            // current time, the note and a blank line, appended to AppPath\mwlog.txt. Append mode
            // creates the file if it is missing. Write errors are swallowed and the stream is
            // closed in finally.
            if (note.StartsWith("#Q:"))
                return;
			System.IO.FileStream fs = null;
			try
			{
                fs= new System.IO.FileStream(Global.AppPath+"\\mwlog.txt",System.IO.FileMode.Append,System.IO.FileAccess.Write);
				if(fs.CanWrite == false)
					return;
				string s= "\r\n[" + System.DateTime.Now.ToString() + "]\r\n" +note+ "\r\n\r\n";
				// The text is turned into UTF-16 bytes and then converted to SupportedEncoding, so
				// the file holds code page 1251 where that page is available and UTF-8 otherwise.
				byte[] b=System.Text.Encoding.Convert( 
					System.Text.Encoding.Unicode, SupportedEncoding, System.Text.Encoding.Unicode.GetBytes(s));
				fs.Write(b, 0, b.Length);
				fs.Flush();
			}
			catch{}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}

		public static void Log(object caller, Exception ex, string msg)
		{
            // Messages starting with #R: are not logged. The report holds the exception message,
            // the optional extra message, the exception's full type name, the Status of a
            // WebException and the caller's type name, and is then passed to Log(string). When the
            // exception is null, nothing is written.
            if (msg != null && msg.StartsWith("#R:"))
                return;
			try
			{
                System.Text.StringBuilder sb = new System.Text.StringBuilder("Error message");
				sb.Append(":\r\n");
				if (ex != null)
					sb.Append(ex.Message);
				else
				{
                    sb.Append("Exception is null");
					return;
				}


				if (msg != null)
				{
					sb.Append("\r\n\r\nAdditional message");
					sb.Append(":\r\n");
					sb.Append(msg);
				}

				
				Type exType = ex.GetType();
				sb.Append("\r\n\r\nException type");
				sb.Append(":\r\n");
				sb.Append(exType.FullName.ToString());
				// This compares the exact type, so Status is added only when the exception's type
				// is WebException itself.
				if (exType == typeof(System.Net.WebException))
				{
					sb.Append("\r\nStatus:"+((System.Net.WebException)ex).Status.ToString());
				}
				
				if (caller != null)
				{

					Type exCaller = caller.GetType();
					sb.Append("\r\n\r\nCaller type");
					sb.Append(":\r\n");
					sb.Append(exCaller.FullName.ToString());
				}

                Global.Log(sb.ToString());
			}
			catch{}
		}
		#endregion //Update

		#region Static properties
        private static ProviderTree providerTree= null;
		/// <summary>
		/// Object with all settings of payment modules.
		/// </summary>
		public static ProviderTree ProviderTree
		{
			get 
			{
                // Created empty on first access. Its contents come from ProviderTree.Load, which
                // LoadSettings calls.
                if (providerTree == null)
                {
                    providerTree = new ProviderTree();
                    return providerTree;
                }
                else return providerTree; 
			}
		}

		private static PaymentCollection payments= null;
		public static PaymentCollection Payments
		{
			get 
			{
                if (payments == null)
                    payments = new PaymentCollection();
                return payments;
			}
        }

		private static BillCollection bills = null;
		public static BillCollection Bills
		{
			get 
			{
                if (bills == null)
                    bills = new BillCollection();
                return bills; 
			}
        }

        public static AddressBook AddressBook
        {
            get { return abook; }
        }

        /// <summary>
        /// Created when the class initialises, unlike the lazily created collections above.
        /// </summary>
        private static AddressBook abook = new AddressBook();

		public static string AppName = "Мобильный кошелёк";
		public static string CoreVersion
		{
			get{ return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2);}
		}

        public static string VersionPrefix
        {
            get{ return "WM ";}
        }

        public static string FullVersion
        {
            get{ return VersionPrefix + CoreVersion;}
        }
		private static MW.Core.PaySysCollection paySystems= null; 
		public static MW.Core.PaySysCollection PaySystems
		{
			get 
			{
                if (paySystems == null)
                    paySystems = new PaySysCollection();
                return paySystems; 
			}
        }

		private static System.Text.Encoding supportedEncoding= null;
		public static System.Text.Encoding SupportedEncoding
		{
			get
			{
				// Every read tries code page 1251 again. If that lookup throws, UTF-8 is used and
				// the 1251 flag is left unchanged.
				try
				{
					supportedEncoding = System.Text.Encoding.GetEncoding(1251);
					encoding1251using= true;
				}
				catch
				{
					supportedEncoding = System.Text.Encoding.UTF8;
				}
				return supportedEncoding!=null ? supportedEncoding : System.Text.Encoding.ASCII ;
			}
        }

		private static bool encoding1251using= false;
		public static bool Encoding1251using
		{
			get
			{
				// The flag is set only as a side effect of the SupportedEncoding getter, so that
				// getter must be read first.
				System.Text.Encoding t= SupportedEncoding;
				return encoding1251using;
			}
		}
		#endregion

		#region Objects

		/// <summary>
		/// User and Network are created when the class initialises, so they exist before
		/// LoadSettings fills them.
		/// </summary>
		private static User user = new User();
		public static User User
		{
			get { return user; }
        }

        private static Network network = new Network();
        public static Network Network
        {
            get { return network; }
        }

		#endregion // Objects

		#region Serweew
		private static System.Collections.Hashtable resultCodes= null;
		public static Hashtable ResultCodes
		{
			get 
			{
                // Filled once, on first access, by InitStdResultCodes. Keys are the codes as
                // decimal strings.
                if (resultCodes == null)
                {
                    resultCodes = new Hashtable();
                    InitStdResultCodes();
                    return resultCodes;
                }
                else 
					return resultCodes; 
			}
		}

        public static string warn495msg = "\n  Для прямых городских номеров необходимо использовать федеральный префикс:\n - МТС 985;\n - Мегафон 925;\n - Билайн 903";
        /// <summary>
        /// Shown at startup in InitFirstScreen to users whose login starts with 495.
        /// </summary>
        public static string warn495msgre = "Рекомендуем Вам перерегистрировать кошелёк на номер в федеральном формате:\n - МТС 985;\n - Мегафон 925;\n - Билайн 903";

		public static string GetResultValue(int resultCode)
		{
			// Compares the code's decimal text with each key, e.g. 220 matches the key "220". An
			// unknown code such as 8 gives Ошибка: followed by 8. Stored texts keep their leading
			// space.
			foreach(DictionaryEntry d in ResultCodes)
			{
				if(resultCode.ToString() == (string)d.Key)
				{
					return (string)d.Value;				
				}
			}
			return "Ошибка: "+resultCode.ToString();
		}

		public static string GetResultValue(string resultCode)
		{
			// The match is exact text, so "07" or " 7" does not find the key "7".
			foreach(DictionaryEntry d in ResultCodes)
			{
				if(resultCode == (string)d.Key)
				{
					return (string)d.Value;				
				}
			}
            return "Ошибка: " + resultCode;
		}
		
		private static void InitStdResultCodes()
		{
			// Hashtable.Add throws on a repeated key, so each code may appear only once here. Keys
			// -1 to -4 share the connection-failure prefix held in ConnErr.
			string ConnErr="Невозможно установить соединение.\n";
			resultCodes.Add("-1", ConnErr+"Проверьте настройки сети");
			resultCodes.Add("-2", ConnErr+"Превышено время ожидания");
			resultCodes.Add("-3", ConnErr+"Соединение преждевременно закрыто");
			resultCodes.Add("-4", ConnErr+"Доступ закрыт");
			resultCodes.Add("-10", " Невозможно отправить SMS");
			resultCodes.Add("0", " OK");
			resultCodes.Add("1", " Провайдер временно недоступен");
			resultCodes.Add("2", " Превышено число попыток");
			resultCodes.Add("3", " Техническая ошибка, нельзя отправить запрос провайдеру");
			resultCodes.Add("4", " Неверный формат счета/телефона");
			resultCodes.Add("5", " Номер не принадлежит оператору");
			resultCodes.Add("7", " Прием платежа запрещен, обратитесь к оператору");
			resultCodes.Add("9", " Timeout от провайдера");
			resultCodes.Add("10", " Дублирование платежа");
			resultCodes.Add("13", " Сервер занят, повторите запрос");
			resultCodes.Add("71", " Домашний оператор не может принять платеж");
			resultCodes.Add("77", " Приём платежа запрещен провайдером");
			resultCodes.Add("79", " Счет абонента не активен");
			resultCodes.Add("83", " В настоящее время прием платежа невозможен");
			resultCodes.Add("84", " Номер телефона вне емкости провайдера");
			resultCodes.Add("130", " Работа с данным провайдером не реализована");
			resultCodes.Add("133", " Нет прав на прием платежей");
			resultCodes.Add("140", " Прием платежа невозможен из-за технического сбоя. Повторите позже");
			resultCodes.Add("150", " Неверный пароль");
			resultCodes.Add("155", " Прием платежа для данного провайдера запрещен");
			resultCodes.Add("215", " Транзакция с таким номером уже есть в базе");
			resultCodes.Add("216", " Ошибка при сохранении транзакции на сервере");
			resultCodes.Add("220", " Недостаток средств");
			resultCodes.Add("236", " Договор с БиЛайн не зарегистрирован");
			resultCodes.Add("241", " Сумма слишком мала");
			resultCodes.Add("242", " Сумма слишком велика");
			resultCodes.Add("243", " Ошибочная авторизация во внешней системе");
			resultCodes.Add("245", " Неверный тип терминала");
			resultCodes.Add("246", " Неверный код подтверждения");
			resultCodes.Add("252", " Неверный терминал, переустановите программу, пожалуйста!");
			resultCodes.Add("270", " Ошибка от провайдера");
			resultCodes.Add("272", " Временно нет связи с провайдером");
			resultCodes.Add("274", " Сумма платежа должна быть целым числом");
			resultCodes.Add("296", " Неверный номер владельца");
			resultCodes.Add("297", " Неверный код подтверждения");
			resultCodes.Add("298", " Пользователь не зарегистрирован в системе");
			resultCodes.Add("299", " Пользователь уже зарегистрирован в системе");
			resultCodes.Add("300", " Другая (неизвестная) ошибка провайдера");
			resultCodes.Add("316", " Вы заблокированы на сутки");
			resultCodes.Add("317", " Дождитесь SMS с кодом подтверждения");
			resultCodes.Add("318", " Не было запроса на регистрацию пользователя");
			resultCodes.Add("330", " Не совпали имя/код подтверждения");
        }

        /// <summary>
        /// Show brief handle of error code
        /// </summary>
        /// <param name="code">Error code</param>
        internal static void HandleError(int code)
        {
            // Code 0 does nothing. Codes 297, 150 and 330 show their message and then open
            // mwAbout(0). Code 299 shows its message, marks the user Registered, stores the
            // password, saves the user and opens the login view. Any other code shows only its
            // message, with an exclamation icon.
            switch (code)
            {
                case 0:
                    break;
                case 297:
                case 150:
                case 330:
                    ScreenManager.ShowMessageBox(GetResultValue(code), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    ScreenManager.GoForward(new mwAbout(0));
                    break;
                case 299:
                    ScreenManager.ShowMessageBox(GetResultValue(code), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    User.UserState = UserState.Registered;
                    // A password whose length is not 32 is replaced by Crypt.GetMD5 of it, with
                    // AutoCryptPass switched off only for that assignment. A password of length 32
                    // is kept as it is.
                    if (User.Password.Length != 32)
                    {
                        User.AutoCryptPass = false;
                        User.Password = Crypt.Crypt.GetMD5(User.Password);
                        User.AutoCryptPass = true;
                    }
                    User.Save();
                    ScreenManager.GoForward(new mwLoginView(User));
                    break;
                default:
                    ScreenManager.ShowMessageBox(GetResultValue(code), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    break;
            }
        }
		#endregion

		#region Directories properties

		public static System.Reflection.Assembly Asm
		{ get { return System.Reflection.Assembly.GetExecutingAssembly(); } }

		public static string AppPath
		{
			// Computed on every read as the folder holding the first module of the executing
			// assembly.
			get{ return System.IO.Path.GetDirectoryName(Asm.GetModules()[0].FullyQualifiedName);}
		}

		public static string SettingsPath
		{
			// The Settings folder is created on demand whenever this property is read.
			get{ 
				   string setbase= "\\Settings";
				   if(!System.IO.Directory.Exists(AppPath+setbase))
				   {
					   System.IO.Directory.CreateDirectory(AppPath+setbase);
				   }
				   return AppPath+setbase; }
		}

		#endregion

		public static string DataTimeFormat
		{
			// "G" is the general date/time pattern: short date followed by long time.
			get{ return "G"; }
		}

		public static Font DefFont
		{
			// Each read returns a new Font: Nina 11 on a smartphone, Tahoma 9 elsewhere. DefFontB
			// follows the same rule in bold.
			get
			{
				if (Device.Platform == Device.PlatformType.Smartphone)
				{
					return new Font("Nina", 11F, FontStyle.Regular);
				}
				else
				{
					return new Font("Tahoma", 9F, FontStyle.Regular);
				}
			}
        }

		public static Font DefFontB
		{
			get
			{
				if(Device.Platform == Device.PlatformType.Smartphone)
				{
					return new Font("Nina", 11F, FontStyle.Bold);
				}
				else
				{
					return new Font("Tahoma", 9F, FontStyle.Bold);
				}
			}
        }
        public static Color PreBlack
        {
            get
            {
                // RGB 1,1,1 is not equal to Color.Black, which is 0,0,0.
                return Color.FromArgb(1, 1, 1);
            }
        }
	}//End of static class Global 


}//End of namespace MW.Core
