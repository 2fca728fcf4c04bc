/*
 * Event delegate signatures that carry BankEventArgs or BankListEventArgs to subscribers.
 */
namespace MW.Core
{
	public delegate void BankEventHandler(object sender, BankEventArgs b);

	public delegate void BankListEventHandler(object sender, BankListEventArgs bl);
}
