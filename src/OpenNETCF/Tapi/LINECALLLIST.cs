/*
 * Declares a TAPI call-list buffer header whose constructor passes the buffer size to the base and
 * records it in dwTotalSize.
 */
namespace OpenNETCF.Tapi
{
    public class LINECALLLIST : TapiStruct
    {
        public int 
            dwTotalSize,
            dwNeededSize,
            dwUsedSize,
            dwCallsNumEntries,
            dwCallsSize,
            dwCallsOffset;

        public LINECALLLIST(int size) : base(size)
        {
            dwTotalSize = size;
        }
    }
}
