/*
 * Declares a TAPI variable-string buffer header whose constructor stores the given buffer size in
 * dwTotalSize.
 */
namespace OpenNETCF.Tapi
{
    public class VARSTRING : TapiStruct
    {
        public int 
            dwTotalSize,
            dwNeededSize,
            dwUsedSize,
            dwStringFormat,
            dwStringSize,
            dwStringOffset;

        public VARSTRING(int size) : base(size)
        {
            dwTotalSize = size;
        }
    }
}
