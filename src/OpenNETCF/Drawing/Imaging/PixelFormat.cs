
/*
 * Three pixel format identifiers with explicit codes; no member is zero.
 */
namespace OpenNETCF.Drawing.Imaging
{
	public enum PixelFormat
	{
		Format16bppRgb555 = 0x21005,
		Format16bppRgb565 = 0x21006,
		Format24bppRgb = 0x21808,
	}
}
