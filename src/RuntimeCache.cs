/*
 * A static Hashtable shared within the app domain; it stays null until some code assigns it.
 */
using System.Collections;

internal class RuntimeCache
{
	internal static Hashtable Table;
}
