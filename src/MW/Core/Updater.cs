using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MW.Controls;
using MW.Core.Net;

namespace MW.Core
{
	/// <summary>
	/// Downloads the update package (Global.CabFileURL) to Global.CabFile on its own thread and
	/// hands it to the device's installer. The events come on that thread: DataCountRead once with
	/// the package size, DataRead with each chunk read, then Finish when the package is complete or
	/// Cancel when the download was stopped or failed. isWorking is already false when Finish or
	/// Cancel is raised.
	/// </summary>
	public class Updater
	{
		/// <summary>
		/// Size of one read from the server, and so the largest DataRead value.
		/// </summary>
		private const int ChunkSize = 4096;

		/// <summary>
		/// Set when the update was started automatically at startup: then only a package newer than
		/// the program is fetched and failures are logged, not shown. Cleared when the update ends.
		/// </summary>
		public bool atStartup = false;

		public event DataReadHandler DataCountRead;
		public event DataReadHandler DataRead;
		public event EventHandler Finish;
		public event EventHandler Cancel;

		private volatile bool working = false;
		private volatile bool cancelled = false;
		private bool immediately = false;
		/// <summary>
		/// The package was given to the installer, which removes it itself.
		/// </summary>
		private bool installing = false;
		/// <summary>
		/// Set by CleanUp: the program is closing, so the events are no longer raised.
		/// </summary>
		private volatile bool closing = false;
		private HttpWebRequest request;
		private Thread thread;
		private object lockflag = new object();

		/// <summary>
		/// True from Update until the download ends.
		/// </summary>
		public bool isWorking
		{
			get {return this.working;}
		}

		/// <summary>
		/// Starts downloading the package unless a download runs already. With immediately the
		/// package is installed as soon as it is here; otherwise the user is asked first.
		/// </summary>
		public void Update(bool immediately)
		{
			lock (lockflag)
			{
				if (working)
					return;
				working = true;
				cancelled = false;
				installing = false;
				this.immediately = immediately;
			}

			thread = new Thread(new ThreadStart(DoDownload));
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Stops a running download; the download thread then removes the partial file and raises
		/// Cancel. Does not wait for it.
		/// </summary>
		public void CancelDownload()
		{
			lock (lockflag)
			{
				if (!working)
					return;
				cancelled = true;
				if (request != null)
					request.Abort();
			}
		}

		/// <summary>
		/// On leaving the program: stops a running download (waiting for it a little, without its
		/// events) and removes a package that was not handed to the installer.
		/// </summary>
		public void CleanUp()
		{
			closing = true;
			CancelDownload();
			Thread t = thread;
			if (t != null)
				t.Join(2000);
			if (!installing)
				DeletePackage();
		}

		private void DoDownload()
		{
			bool startup = atStartup;
			string error = null;
			bool complete = false;
			bool noUpdate = false;

			try
			{
				complete = Download(startup);
			}
			catch (Exception ex)
			{
				if (!cancelled)
				{
					WebException we = ex as WebException;
					HttpWebResponse r = (we == null) ? null : we.Response as HttpWebResponse;
					if (r != null && r.StatusCode == HttpStatusCode.NotModified)
						noUpdate = true;
					else
					{
						error = (r != null) ? "Обновление не найдено на сервере" : "Невозможно установить соединение с сервером обновлений";
						Global.Log(this, ex, "Ошибка при загрузке обновления");
					}
				}
			}

			if (!complete && !cancelled && !noUpdate && error == null)
				error = "Обновление загружено не полностью";
			if (!complete)
				DeletePackage();

			lock (lockflag)
			{
				request = null;
				working = false;
				atStartup = false;
			}

			if (closing)
				return;

			if (complete)
			{
				Raise(Finish);
				OnUI(new EventHandler(OfferInstall));
			}
			else
			{
				Raise(Cancel);
				if (error != null && !startup)
					ShowError(error);
			}
		}

		/// <summary>
		/// The handlers may marshal to a form that is closing; their failure must not end the
		/// program from this thread.
		/// </summary>
		private void Raise(EventHandler handler)
		{
			try
			{
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Обновление: ошибка в обработчике события");
			}
		}

		/// <summary>
		/// Reads the package into Global.CabFile. Returns false when stopped by CancelDownload.
		/// </summary>
		private bool Download(bool startup)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Global.CabFileURL);
			req.Method = "GET";
			req.Timeout = 30000;
			if (startup)
			{
				// Only a package newer than the running program counts as an update.
				req.IfModifiedSince = File.GetLastWriteTime(Global.Asm.GetModules()[0].FullyQualifiedName);
			}

			lock (lockflag)
			{
				if (cancelled)
					return false;
				request = req;
			}

			using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
			using (Stream input = response.GetResponseStream())
			using (FileStream output = new FileStream(Global.CabFile, FileMode.Create, FileAccess.Write))
			{
				// The bar needs the size first; without it no progress is reported.
				int total = (int)response.ContentLength;
				if (total > 0 && DataCountRead != null && !closing)
					DataCountRead(this, total);

				byte[] buffer = new byte[ChunkSize];
				int done = 0;
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (cancelled)
						return false;

					output.Write(buffer, 0, read);
					Network.OverallReceivedBytes += read;

					// The bar adds each chunk, so the sum reported never goes past the total.
					int step = (total > 0) ? Math.Min(read, total - done) : 0;
					done += read;
					if (step > 0 && DataRead != null && !closing)
						DataRead(this, step);
				}

				return !cancelled && (total <= 0 || done >= total);
			}
		}

		/// <summary>
		/// Runs on the UI thread once the package is here: installs it, asking first unless the
		/// update was started with immediately.
		/// </summary>
		private void OfferInstall(object sender, EventArgs e)
		{
			if (!immediately)
			{
				DialogResult res = ScreenManager.ShowMessageBox("Обновление загружено. Установить сейчас?", "",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (res != DialogResult.Yes)
					return;
			}
			installing = true;
			Utils.Execute(Global.CabFile);
		}

		private void ShowError(string text)
		{
			OnUI(delegate(object sender, EventArgs e)
			{
				ScreenManager.ShowMessageBox(text, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			});
		}

		/// <summary>
		/// Message boxes and the installer are started on the thread of the main form.
		/// </summary>
		private void OnUI(EventHandler handler)
		{
			Form main = ScreenManager.MainForm;
			try
			{
				if (main != null && !main.IsDisposed && main.InvokeRequired)
					main.Invoke(handler);
				else
					handler(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Обновление: ошибка при обращении к главному окну");
			}
		}

		private void DeletePackage()
		{
			try
			{
				if (File.Exists(Global.CabFile))
					File.Delete(Global.CabFile);
			}
			catch (Exception ex)
			{
				Global.Log(this, ex, "Обновление: не удалось удалить " + Global.CabFile);
			}
		}
	}
}
