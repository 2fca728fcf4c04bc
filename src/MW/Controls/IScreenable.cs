/*
 * Contract for a screen that supplies its own main menu and the control to display.
 */
using System.Windows.Forms;

namespace MW.Controls
{
	public interface IScreenable
	{
		MainMenu InitMainMenu();

		Control GetControl();
	}
}
