// Stand-in: starts the payment server that replaces the payment service (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace PaymentServer
{
	/// <summary>
	/// PaymentServer [--port N] [--device DIR] [--balance RUB] [--data DIR] [--delay SECONDS]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8111;
			string device = Environment.GetEnvironmentVariable("MW_DEVICE");
			decimal balance = 1000m;
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
			int delay = 5;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					string value = i + 1 < args.Length ? args[i + 1] : null;
					switch (args[i])
					{
						case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
						case "--device": device = value; i++; break;
						case "--balance": balance = decimal.Parse(value, CultureInfo.InvariantCulture); i++; break;
						case "--data": data = value; i++; break;
						case "--delay": delay = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
						default: throw new ArgumentException("unknown option " + args[i]);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: PaymentServer [--port N] [--device DIR] [--balance RUB] [--data DIR] [--delay SECONDS]");
				return 2;
			}

			if (!string.IsNullOrEmpty(device))
				device = Path.GetFullPath(device);
			Server server = new Server(Path.GetFullPath(data), device, balance);
			server.ProcessingSeconds = delay;
			server.Start(port);
			Console.WriteLine("PaymentServer listening on http://127.0.0.1:" + server.Port + "/ (run the client with http_proxy=http://127.0.0.1:" + server.Port + ")");
			Console.WriteLine("data " + server.DataDir + "; device " + (server.DeviceDir ?? "(none: SMS only printed)") + "; new wallets get " + Server.F(balance) + " RUB; payments carried out after " + delay + " s");
			Console.Out.Flush();
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
