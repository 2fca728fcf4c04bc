/*
 * Static helpers used across the app: hex conversion between strings and bytes, dd.mm.yyyy date
 * text, reading the device ID through a kernel IOCTL, launching a file through the shell, and
 * switching on a ListView's gradient style. The native calls go to coredll. GetDeviceID retries
 * with a larger buffer when the kernel reports the buffer too small, and SetGradient briefly
 * captures the mouse to learn the list's window handle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace MW.Core
{
	public class Utils
	{
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        private const int LVS_EX_GRADIENT = 0x20000000; //Gradient
        private const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize,
           byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("coredll")]
        static private extern int ShellExecuteEx(ref _SHELLEXECUTEEX ex);

        [DllImport("coredll")]
        static private extern IntPtr LocalAlloc(int flags, int size);

        [DllImport("coredll")]
        static private extern void LocalFree(IntPtr ptr);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();

        [DllImport("coredll.dll")]
        static private extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        private struct _SHELLEXECUTEEX 
        {
            public uint cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public IntPtr lpVerb;
            public IntPtr lpFile;
            public IntPtr lpParameters;
            public IntPtr lpDirectory;
            public Int32 nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public IntPtr lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        } 

        /// <summary>
        /// Indexed by a 4-bit value, so ToHexString always produces uppercase digits.
        /// </summary>
        public static char[] hexDigits = {
                                           '0', '1', '2', '3', '4', '5', '6', '7',
                                           '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
                                         };

        private static int METHOD_BUFFERED = 0;
        private static int FILE_ANY_ACCESS = 0;
        private static int FILE_DEVICE_HAL = 0x00000101;
        /// <summary>
        /// With the values above this evaluates to (0x101 &lt;&lt; 16) | (21 &lt;&lt; 2) =
        /// 0x01010054, because the access and method parts are 0.
        /// </summary>
        private static int IOCTL_HAL_GET_DEVICEID = 
                          (FILE_DEVICE_HAL << 16) 
                        | (FILE_ANY_ACCESS << 14) 
                        | (21 << 2) | METHOD_BUFFERED;

		/// <summary>
		/// Reads two characters per byte as hex: "0A1F" gives {0x0A, 0x1F}. With an odd length the
		/// last character is dropped, and a non-hex pair makes Int32.Parse throw FormatException.
		/// </summary>
		public static byte[] GetByteFromString(string inHexString)
		{
			Byte[] b = new byte[inHexString.Length/2];
			for (int i=0; i<inHexString.Length/2; i++) 
			{
				b[i] = (Byte)Int32.Parse(
					Char.ToString(inHexString[i*2])+Char.ToString(inHexString[i*2+1]),
					NumberStyles.HexNumber);
			}
			return b;
		}

        public static string ToHexString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                // High nibble first: byte 0xAB gives b >> 4 = 10 -> 'A' and b & 0xF = 11 -> 'B'.
                chars[i * 2] = hexDigits[b >> 4];
                chars[i * 2 + 1] = hexDigits[b & 0xF];
            }
            return new string(chars);
        }

        public static string DateConvert(DateTime dt)
        {
            string day, month, year;
            int buf = dt.Day;
            day = buf.ToString();
            buf = dt.Month;
            month = buf.ToString();
            buf = dt.Year;
            year = buf.ToString();

            // Day and month are padded to two digits, so day 5 and month 3 give "05.03." followed
            // by the year as ToString prints it, without padding.
            if (day.Length == 1)
                day = "0" + day;
            if (month.Length == 1)
                month = "0" + month;

            return day + "." + month + "." + year;
        }

        public static string GetDeviceID()
        {
            // The first four bytes hold the buffer size; 20 bytes fit the five 32-bit header
            // fields read after the loop, which are the size followed by the offset and length of
            // two IDs.
            byte[] outbuff = new byte[20];
            int outsize;
            bool done = false;

            Int32 outbuffsize = outbuff.Length;
            System.BitConverter.GetBytes(outbuffsize).CopyTo(outbuff, 0);
            outsize = 0;
            while (!done)
            {

                if (KernelIoControl(IOCTL_HAL_GET_DEVICEID,
                                    IntPtr.Zero,
                                    0,
                                    outbuff,
                                    outbuffsize,
                                    ref outsize))
                {
                    done = true;
                }
                else
                {
                    int error = Marshal.GetLastWin32Error();
                    switch (error)
                    {
                        case ERROR_NOT_SUPPORTED:
                            throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device", new Win32Exception(error));

                        case ERROR_INSUFFICIENT_BUFFER:
                            // The needed size is read back from the first four bytes, a buffer of
                            // that size is allocated with the size written into it again, and the
                            // call is retried; any other error ends the loop with an exception.
                            outbuffsize = BitConverter.ToInt32(outbuff, 0);
                            outbuff = new byte[outbuffsize];
                            BitConverter.GetBytes(outbuffsize).CopyTo(outbuff, 0);
                            break;

                        default:
                            throw new Win32Exception(error, "Unexpected error");
                    }
                }
            }

            // Byte offsets 4 to 16 give the offset and length of two ID blocks inside the buffer.
            // Each block's bytes become two uppercase hex digits, and the blocks are joined by
            // "-": bytes 01 02 and AB give "0102-AB".
            int presetIDOffset = BitConverter.ToInt32(outbuff, 4);
            int presetIDSize = BitConverter.ToInt32(outbuff, 8);

            int platformIDOffset = BitConverter.ToInt32(outbuff, 12);
            int platformIDSize = BitConverter.ToInt32(outbuff, 16);

            StringBuilder sb = new StringBuilder();
            for (int j = presetIDOffset; j < (presetIDOffset + presetIDSize); j++)
            {
                sb.Append(string.Format("{0:X2}", outbuff[j]));
            }
            sb.Append("-");
            for (int j = platformIDOffset; j < (platformIDOffset + platformIDSize); j++)
            {
                sb.Append(string.Format("{0:X2}", outbuff[j]));
            }

            return sb.ToString();
        }

        public static void Execute(string filename)
        {
            // Exceptions in this block are logged through Global.Log and are not passed to the
            // caller.
            try
            {
                // Two bytes per UTF-16 character plus two for a terminator: "a.exe" needs 12
                // bytes, and the copy fills the first 10 of them.
                int fileNameBufferSize = filename.Length * 2 + 2;
                IntPtr fileNameBuffer = LocalAlloc(0x40, fileNameBufferSize);
                Marshal.Copy(Encoding.Unicode.GetBytes(filename), 0, fileNameBuffer, fileNameBufferSize - 2);

                _SHELLEXECUTEEX shea = new _SHELLEXECUTEEX();

                shea.cbSize = (uint)Marshal.SizeOf(shea);
                shea.dwHotKey = 0;
                shea.fMask = 0;
                shea.hIcon = IntPtr.Zero;
                shea.hInstApp = IntPtr.Zero;
                shea.hProcess = IntPtr.Zero;
                shea.lpClass = IntPtr.Zero;
                shea.lpDirectory = IntPtr.Zero;
                shea.lpIDList = IntPtr.Zero;
                shea.lpParameters = IntPtr.Zero;
                shea.lpVerb = IntPtr.Zero;
                shea.nShow = 0;
                shea.lpFile = fileNameBuffer;

                ShellExecuteEx(ref shea);
                LocalFree(fileNameBuffer);
            }
            catch (Exception ex)
            {
                Global.Log(null, ex, "Ошибка при запуска файла");
            }
        }

        public static void SetGradient(ListView listView)
        {
            // Capturing the mouse makes the list the capture window, so GetCapture returns its
            // native handle; capture is released right after the style message is sent.
            listView.Capture = true;
            IntPtr handle = Utils.GetCapture();
            Utils.SendMessage(handle, LVM_SETEXTENDEDLISTVIEWSTYLE, 0, LVS_EX_GRADIENT);
            listView.Capture = false;
            listView.Refresh();
        }
    }
}
