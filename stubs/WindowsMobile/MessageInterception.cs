// Stand-in for Microsoft.WindowsMobile.PocketOutlook.MessageInterception: catching the SMS that
// arrive at the device. On the stand-in device an SMS arrives as a file "*.sms" in the folder inbox/
// of its state folder (MW_DEVICE): the first line is the sender's address, the rest is the body.
// A run or the payment server stand-in drops it there (best written under another name and then
// renamed to *.sms). A timer on the UI thread looks into the folder every 300 ms; each file found is
// deleted and handed, as MessageReceived, to every MessageInterceptor that is not disposed. While a
// modal window (a message box) is open the messages wait for it to close, as if they came a moment
// later: the program reacts to an SMS with its own exchanges and message boxes, which it cannot start
// from inside a handler that is still showing one (Network.Finish holds the network lock).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsMobile.StandIn;

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
	public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

	/// <summary>
	/// The message that has arrived.
	/// </summary>
	public class MessageInterceptorEventArgs : EventArgs
	{
		private Message message;

		public MessageInterceptorEventArgs(Message message)
		{
			this.message = message;
		}

		public Message Message
		{
			get { return message; }
		}
	}

	/// <summary>
	/// Raises MessageReceived for every SMS that arrives while it lives. Make it on the UI thread:
	/// the events come on the thread that made the first live interceptor.
	/// </summary>
	public class MessageInterceptor : IDisposable
	{
		private const int PollInterval = 300;

		private static readonly List<MessageInterceptor> interceptors = new List<MessageInterceptor>();
		private static Timer timer;
		private static bool delivering = false;

		public event MessageInterceptorEventHandler MessageReceived;

		public MessageInterceptor()
		{
			interceptors.Add(this);
			if (timer == null)
			{
				timer = new Timer();
				timer.Interval = PollInterval;
				timer.Tick += new EventHandler(OnTick);
				timer.Enabled = true;
			}
		}

		/// <summary>
		/// Stops the interception; the last one stops the polling.
		/// </summary>
		public void Dispose()
		{
			interceptors.Remove(this);
			if (interceptors.Count == 0 && timer != null)
			{
				timer.Enabled = false;
				timer.Dispose();
				timer = null;
			}
		}

		/// <summary>
		/// Hands the waiting messages on, oldest name first. A handler may show a message box, whose
		/// loop runs this timer again: the messages then wait for the first round to end.
		/// </summary>
		private static void OnTick(object sender, EventArgs e)
		{
			if (delivering || ModalWindowOpen())
				return;
			delivering = true;
			try
			{
				SmsMessage sms;
				while ((sms = TakeMessage()) != null)
				{
					MessageInterceptorEventArgs args = new MessageInterceptorEventArgs(sms);
					foreach (MessageInterceptor interceptor in interceptors.ToArray())
					{
						if (interceptors.Contains(interceptor) && interceptor.MessageReceived != null)
							interceptor.MessageReceived(interceptor, args);
					}
				}
			}
			finally
			{
				delivering = false;
			}
		}

		private static bool ModalWindowOpen()
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.Modal && form.Visible)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads and deletes the first *.sms file of the inbox; null when there is none. A file that
		/// cannot be read yet (still being written) is left for the next round.
		/// </summary>
		private static SmsMessage TakeMessage()
		{
			string inbox = DeviceFolder.File("inbox");
			if (!Directory.Exists(inbox))
				return null;
			string[] files = Directory.GetFiles(inbox, "*.sms");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string text;
				try
				{
					text = File.ReadAllText(file, DeviceFolder.TextEncoding);
					File.Delete(file);
				}
				catch (IOException)
				{
					continue;
				}
				catch (UnauthorizedAccessException)
				{
					continue;
				}

				string from, body;
				int end = text.IndexOf('\n');
				if (end < 0)
				{
					from = text;
					body = "";
				}
				else
				{
					from = text.Substring(0, end);
					body = text.Substring(end + 1).Replace("\r\n", "\n").TrimEnd('\n');
				}
				return new SmsMessage(new Recipient(from.Trim()), body);
			}
			return null;
		}
	}
}
