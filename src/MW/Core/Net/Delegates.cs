/*
 * Callback signatures that report an integer data value or a file message string.
 */
namespace MW.Core.Net
{
	public delegate void DataReadHandler(object sender, int dataValue);

	public delegate void FileCheckHandler(object sender, string fileMessage);
}
