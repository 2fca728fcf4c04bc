/*
 * Keeps a stack of IScreenable screens shown on one form, where the top of the stack is the
 * visible screen. Init must run first, since it stores the form, creates the lock object and, on
 * Pocket PC only, creates the input panel. GoForward pushes a screen and shows it, GoBack pops the
 * top screen, removes its control and reshows the one beneath, and GoHome pops everything and
 * keeps only the bottom screen. Show adds the screen's control to the form, installs the menu the
 * screen builds, and brings the control to front with focus. Message boxes are shown under a
 * shared lock.
 */
using System.Collections;
using System.Windows.Forms;
using MW.Core;
using Microsoft.WindowsCE.Forms;

namespace MW.Controls
{
    /// <summary>
    /// Класс управляющий Screen
    /// </summary>
    public class ScreenManager
    {
        private static Form m_form;
        /// <summary>
        /// The bottom element is the first screen pushed, which GoHome keeps.
        /// </summary>
        private static Stack screens = new Stack();
        private static InputPanel sip; // управление сип панелью
        /// <summary>
        /// Created in Init and shared by all ShowMessageBox overloads, so only one of them shows a
        /// box at a time across threads.
        /// </summary>
        private static object lockObj;

        public static void Init(Form form)
        {
            m_form = form;
            lockObj = new object();

            if (Device.Platform == Device.PlatformType.PocketPC)
                sip = new InputPanel();
        }

        // "Прыжок" вперед
        public static void GoForward(IScreenable newScreen)
        {
            screens.Push(newScreen);
            Show(newScreen);
        }

        // "Прыжок" вперед
        public static void GoForward(IScreenable newScreen, bool disableBack)
        {
            // The current screen's control is disabled before the new one is pushed; Show sets
            // Enabled back to true when GoBack shows that screen again.
            GetCurrentScreenItem().GetControl().Enabled = false;

            screens.Push(newScreen);
            Show(newScreen);
        }

        // "Прыжок" назад
        public static void GoBack()
        {
            // sip exists only on Pocket PC, so on other platforms this step is skipped.
            if (sip != null)
                sip.Enabled = false;

            if (screens.Count == 0)
                return;
            // Only the top screen's control leaves the form; controls of lower screens were never
            // removed.
            m_form.Controls.Remove(((IScreenable)screens.Pop()).GetControl());

            // When the popped screen was the last one, nothing is shown afterwards.
            if (screens.Count == 0)
                return;

            // Peek, not Pop, so the revealed screen stays on the stack as the current one.
            Show((IScreenable)screens.Peek());
        }

        // Получить текущий screen
        public static IScreenable GetCurrentScreenItem()
        {
            // Returns null when the stack is empty.
            IScreenable screen = null;
            if (screens.Count != 0)
                screen = (IScreenable)screens.Peek();

            return screen;
        }

        // Вернуться домой ("прыжок" вверх)
        public static void GoHome()
        {
            if (sip != null)
                sip.Enabled = false;

            IScreenable mainscreen = null;
            // Example: a stack of Home, A, B pops B, then A, then Home, so mainscreen ends up
            // holding Home.
            while (screens.Count != 0)
            {
                mainscreen = (IScreenable)screens.Pop();
                m_form.Controls.Remove(mainscreen.GetControl());
            }

            // The bottom screen is shown and pushed back, leaving a stack of one.
            Show(mainscreen);
            screens.Push(mainscreen);
        }

        /// <summary>
        /// Unlike GoHome, this leaves the stack empty and shows no screen.
        /// </summary>
        public static void Clear()
        {
            while (screens.Count != 0)
            {
                m_form.Controls.Remove(((IScreenable)screens.Pop()).GetControl());
            }
        }

        public static Form MainForm
        {
            get { return m_form; }
        }

        /// <summary>
        /// Вывести содержимое экрана на форму
        /// </summary>
        private static void Show(IScreenable screen)
        {
            m_form.Controls.Add(screen.GetControl());
            // Re-enables a control that the two-argument GoForward disabled.
            if (!screen.GetControl().Enabled)
                screen.GetControl().Enabled = true;

            if (m_form != null)
                m_form.Menu = screen.InitMainMenu();

            screen.GetControl().Show();
            screen.GetControl().BringToFront();
            screen.GetControl().Focus();
        }

        public static DialogResult ShowMessageBox(string text)
        {
            DialogResult msgRes;

            lock (lockObj)
            {
                msgRes = System.Windows.Forms.MessageBox.Show(text);
            }
            return msgRes;
        }

        public static DialogResult ShowMessageBox(string text, string caption)
        {
            DialogResult msgRes;

            lock (lockObj)
            {
                msgRes = MessageBox.Show(text, caption);
            }
            return msgRes;
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttos, MessageBoxIcon icon,
                                                    MessageBoxDefaultButton defbut)
        {
            DialogResult msgRes;

            lock (lockObj)
            {
                msgRes = MessageBox.Show(text, caption, buttos, icon, defbut);
            }
            
            return msgRes;
        }

    }
}
