/*
 * Kinds of input mask for text entry; None is zero, so it is the default value.
 */
namespace MW.Controls
{
	public enum InputMaskType
	{
		None = 0,
		SSN = 1,
		Phone = 2,
		Zip = 3,
		Custom = 4
	}
}
