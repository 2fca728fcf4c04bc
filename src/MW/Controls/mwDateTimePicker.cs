/*
 * Enums for a picker's long or short display and its single-date or period selection.
 */
namespace MW.Controls
{
	public enum DateTimePickerFormat
	{
		Long = 0,
		Short = 1
	}

	public enum DateTimePickerMode
	{
		OneDate = 0,
		Period = 1
	}
}
