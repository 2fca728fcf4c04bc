
/*
 * Line dash styles; Solid is zero, so it is the default value.
 */
namespace OpenNETCF.Drawing.Drawing2D
{
	public enum DashStyle
	{
		Dash = 1,
		Solid = 0
	}
}
