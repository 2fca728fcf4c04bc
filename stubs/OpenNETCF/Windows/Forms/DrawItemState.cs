// Stand-in for OpenNETCF.Windows.Forms.DrawItemState: the state of a row that an owner-drawn list
// hands to OnDrawItem (see OwnerDrawnList.cs).
using System;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// State of the row being drawn. Flags; the stand-in list gives None or exactly Selected.
	/// </summary>
	[Flags]
	public enum DrawItemState
	{
		None = 0,
		Selected = 1
	}
}
