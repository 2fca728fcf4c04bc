/*
 * Nine alignment positions, each a distinct bit. The rows start at 1, 16 and 256.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
	public enum ContentAlignment
	{
		TopLeft = 1,
		TopCenter = 2,
		TopRight = 4,
		MiddleLeft = 16,
		MiddleCenter = 32,
		MiddleRight = 64,
		BottomLeft = 256,
		BottomCenter = 512,
		BottomRight = 1024
	}
}
