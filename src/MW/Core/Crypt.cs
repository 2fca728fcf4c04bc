using System;
using System.IO;
using System.Security.Cryptography;

namespace MW.Core.Crypt
{
	/// <summary>
	/// Digests and encryption for the protocol and for auth.dat. Text is turned into bytes with
	/// Global.SupportedEncoding (code page 1251 where the device has it), and binary results are
	/// written as uppercase hex through Utils.ToHexString.
	/// </summary>
	/// <remarks>
	/// Encryption is Rijndael (AES-128, CBC) with PaddingMode.Zeros. The 16-byte cipher key is the
	/// MD5 of the key text, for example of the password digest that client and server both know.
	/// The hex text is the random 16-byte IV followed by the cipher text, so the same text never
	/// gives the same hex twice.
	/// </remarks>
	public class Crypt
	{
		/// <summary>
		/// Block size of the cipher in bytes; the IV is this long.
		/// </summary>
		private const int BlockBytes = 16;

		/// <summary>
		/// MD5 of the text as 32 uppercase hex digits, e.g. "" gives
		/// "D41D8CD98F00B204E9800998ECF8427E".
		/// </summary>
		public static string GetMD5(string text)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			return Utils.ToHexString(md5.ComputeHash(Global.SupportedEncoding.GetBytes(text)));
		}

		/// <summary>
		/// Key for auth.dat while a PIN is used. It is made from the device ID, so the file opens
		/// only on the device that wrote it. Where the ID cannot be read the key falls back to one
		/// made from the program name alone.
		/// </summary>
		public static string CreateKey()
		{
			string deviceID;
			try
			{
				deviceID = Utils.GetDeviceID();
			}
			catch
			{
				deviceID = "";
			}
			return GetMD5(Global.AppName + deviceID);
		}

		/// <summary>
		/// Protocol encryption: the key is the user's password digest, which the server keeps for
		/// the login sent in front of the text.
		/// </summary>
		public static string Encrypt(string text)
		{
			return Encrypt(Global.User.Password, text);
		}

		/// <summary>
		/// Encrypts the text with the key and returns hex: the IV, then the cipher text.
		/// </summary>
		public static string Encrypt(string key, string text)
		{
			byte[] data = Global.SupportedEncoding.GetBytes(text);

			using (Rijndael cipher = CreateCipher(key))
			{
				cipher.GenerateIV();
				byte[] iv = cipher.IV;

				MemoryStream ms = new MemoryStream();
				ms.Write(iv, 0, iv.Length);
				using (CryptoStream cs = new CryptoStream(ms, cipher.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
					cs.FlushFinalBlock();
				}
				return Utils.ToHexString(ms.ToArray());
			}
		}

		/// <summary>
		/// Decrypts hex made by Encrypt with the same key. The zero bytes that pad the last block
		/// are removed. A wrong key gives unreadable text, not an exception; hex shorter than the IV
		/// or not a whole number of blocks throws CryptographicException.
		/// </summary>
		public static string Decrypt(string key, string hex)
		{
			byte[] all = Utils.GetByteFromString(hex.Trim());
			if (all.Length < BlockBytes || all.Length % BlockBytes != 0)
				throw new CryptographicException("Неверная длина зашифрованных данных");

			using (Rijndael cipher = CreateCipher(key))
			{
				byte[] iv = new byte[BlockBytes];
				Array.Copy(all, 0, iv, 0, BlockBytes);
				cipher.IV = iv;

				byte[] plain = cipher.CreateDecryptor().TransformFinalBlock(all, BlockBytes, all.Length - BlockBytes);

				int length = plain.Length;
				while (length > 0 && plain[length - 1] == 0)
					length--;
				return Global.SupportedEncoding.GetString(plain, 0, length);
			}
		}

		/// <summary>
		/// AES-128 in CBC mode with zero padding; the key bytes are the MD5 of the key text.
		/// </summary>
		private static Rijndael CreateCipher(string key)
		{
			MD5 md5 = new MD5CryptoServiceProvider();

			Rijndael cipher = new RijndaelManaged();
			cipher.BlockSize = BlockBytes * 8;
			cipher.KeySize = 128;
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.Zeros;
			cipher.Key = md5.ComputeHash(Global.SupportedEncoding.GetBytes(key == null ? "" : key));
			return cipher;
		}
	}
}
