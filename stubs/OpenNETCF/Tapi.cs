// Stand-in for parts of the OpenNETCF library (OpenNETCF.Tapi) that the first commit lacks:
// the GPRS throughput classes of TapiData and the byte copier of TapiStruct.Load/Store.
using System;
using System.Reflection;

namespace OpenNETCF.Tapi
{
	/// <summary>
	/// GPRS peak throughput classes; as in the other GPRS enums, the classes start at 2.
	/// </summary>
	public enum PEAKTHRUCLASS
	{
		UNKNOWN = 0,
		SUBSCRIBED = 1,
		CLASS_1 = 2,
		CLASS_2 = 3,
		CLASS_3 = 4,
		CLASS_4 = 5,
		CLASS_5 = 6,
		CLASS_6 = 7,
		CLASS_7 = 8,
		CLASS_8 = 9,
		CLASS_9 = 10
	}

	/// <summary>
	/// GPRS mean throughput classes, 1 to 18 and best effort (31).
	/// </summary>
	public enum MEANTHRUCLASS
	{
		UNKNOWN = 0,
		SUBSCRIBED = 1,
		CLASS_1 = 2,
		CLASS_2 = 3,
		CLASS_3 = 4,
		CLASS_4 = 5,
		CLASS_5 = 6,
		CLASS_6 = 7,
		CLASS_7 = 8,
		CLASS_8 = 9,
		CLASS_9 = 10,
		CLASS_10 = 11,
		CLASS_11 = 12,
		CLASS_12 = 13,
		CLASS_13 = 14,
		CLASS_14 = 15,
		CLASS_15 = 16,
		CLASS_16 = 17,
		CLASS_17 = 18,
		CLASS_18 = 19,
		BESTEFFORT = 32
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
