
/*
 * Connection modes whose values follow declaration order: Synchronous 0, Asynchronous 1.
 */
namespace OpenNETCF.Net
{
	public enum ConnectionMode
	{
		Synchronous,
		Asynchronous
	}
}
