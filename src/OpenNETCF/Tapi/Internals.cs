/*
 * Base type for fixed-size structures exchanged as raw bytes: each instance owns a byte buffer,
 * and Load and Store pass that buffer together with the object to ByteCopy, in opposite
 * directions. Before that, the constructor uses reflection to allocate every array field at the
 * size given by its ArrayAttribute and to initialise nested struct fields the same way.
 */
using System;
using System.Reflection;

namespace OpenNETCF.Tapi
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class InternalAttribute : Attribute
    {
    }

    /// <summary>
    /// Gives the element count InitStructs uses to allocate an array field; an array field without
    /// exactly one of these makes InitStructs throw NotSupportedException.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class ArrayAttribute : Attribute
    {
        public int Size;

        public ArrayAttribute(int size)
        {
            this.Size = size;
        }
    }

    public class TapiStruct
    {
        [Internal()]
        byte[] m_data;

        public TapiStruct(int nSize)
        {
            m_data = new byte[nSize];
            InitStructs(this);
        }

        public void Load()
        {
            ByteCopy.ByteArrayToStruct(m_data, this);
        }

        public void Store()
        {
            ByteCopy.StructToByteArray(this, m_data);
        }

        public byte[] Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        /// <summary>
        /// Walks the instance fields of obj's runtime type, allocating arrays and recursing into
        /// non-primitive value types. A struct field comes back as a boxed copy, so the initialised
        /// copy must be written back with SetValue, which is why the method returns obj.
        /// </summary>
        protected object InitStructs(object obj)
        {
            FieldInfo[] fiArray = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach(FieldInfo fi in fiArray)
            {
                Type tField = fi.FieldType;

                if (tField.IsArray)
                {
                    object[] attrArray = fi.GetCustomAttributes(typeof(ArrayAttribute), true);
                    if (attrArray.Length != 1)
                    {
                        throw new NotSupportedException(string.Format("Field {0}: Must have Array attribute with size specified", fi.Name)); 
                    }

                    ArrayAttribute attr = attrArray[0] as ArrayAttribute;

                    int nArraySize = attr.Size;

                    fi.SetValue(obj, Array.CreateInstance(fi.FieldType.GetElementType(), nArraySize));
                }
                else if (tField.IsValueType && !tField.IsPrimitive)
                { 
                    fi.SetValue(obj, InitStructs(fi.GetValue(obj)));
                }
            }
            return obj;
        }
    }

    public class LINEOPERATORSTATUS : TapiStruct
    {
        public int dwTotalSize;
        public int dwNeededSize;
        public int dwUsedSize;
        public int dwPreferredCount;
        public int dwPreferredSize;
        public int dwPreferredOffset;
        public int dwAvailableCount;
        public int dwAvailableSize;
        public int dwAvailableOffset;        
                
        /// <summary>
        /// The base constructor, which runs InitStructs, finishes before dwTotalSize is set to the
        /// buffer size.
        /// </summary>
        public LINEOPERATORSTATUS(int size) : base(size)
        {
            this.dwTotalSize = size;
        }
    }
}
