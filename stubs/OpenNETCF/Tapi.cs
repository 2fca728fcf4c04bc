// Stand-in for parts of the OpenNETCF library (OpenNETCF.Tapi) that the first commit lacks:
// the GPRS throughput classes of TapiData and the byte copier of TapiStruct.Load/Store.
using System;
using System.Reflection;

namespace OpenNETCF.Tapi
{
	/// <summary>
	/// GPRS peak throughput class (the type of a TapiData field; the program reads no value of it).
	/// </summary>
	public enum PEAKTHRUCLASS
	{
	}

	/// <summary>
	/// GPRS mean throughput class (the type of a TapiData field; the program reads no value of it).
	/// </summary>
	public enum MEANTHRUCLASS
	{
	}

	/// <summary>
	/// Copies the public int fields of a TapiStruct, in their declared order, to and from its bytes.
	/// </summary>
	public class ByteCopy
	{
		static FieldInfo[] IntFields(object obj)
		{
			FieldInfo[] all = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			return Array.FindAll(all, delegate(FieldInfo f) { return f.FieldType == typeof(int); });
		}

		public static void ByteArrayToStruct(byte[] data, object obj)
		{
			FieldInfo[] fields = IntFields(obj);
			for (int i = 0; i < fields.Length && i * 4 + 4 <= data.Length; i++)
				fields[i].SetValue(obj, BitConverter.ToInt32(data, i * 4));
		}

		public static void StructToByteArray(object obj, byte[] data)
		{
			FieldInfo[] fields = IntFields(obj);
			for (int i = 0; i < fields.Length && i * 4 + 4 <= data.Length; i++)
				BitConverter.GetBytes((int)fields[i].GetValue(obj)).CopyTo(data, i * 4);
		}
	}
}
