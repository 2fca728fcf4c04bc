/*
 * Frame kinds with explicit values; 2 has no named member.
 */
using System.Windows.Forms;

namespace OpenNETCF.Drawing
{
	public enum FrameType
	{
		Caption = 1,
		Scroll = 3,
		Button = 4
	}
}
