/*
 * Strips a window's title-bar icon: it adds the dialog-modal-frame extended style, clears the
 * small and big icons with WM_SETICON, then makes Windows redraw the frame so the change shows.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Handles the icon in a window's title bar
    /// </summary>
    internal static class IconHelper
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Removes the window's icon (dialog frame, no icons, frame redrawn)
        /// </summary>
        /// <param name="window">window whose handle exists (from OnSourceInitialized on)</param>
        public static void RemoveIcon(Window window)
        {
            IntPtr hWnd = new WindowInteropHelper(window).Handle;

            // Reads the current extended style and ORs the flag in, so the window's other extended
            // styles stay set.
            int exStyle = WinAPI.GetWindowLong(hWnd, GWL_EXSTYLE).ToInt32();
            SetWindowLong(hWnd, GWL_EXSTYLE, exStyle | WS_EX_DLGMODALFRAME);

            // A zero lParam clears the icon; the small and big icons are set separately, so both
            // are cleared.
            SendMessage(hWnd, WM_SETICON, new IntPtr(ICON_SMALL), IntPtr.Zero);
            SendMessage(hWnd, WM_SETICON, new IntPtr(ICON_BIG), IntPtr.Zero);

            // SWP_FRAMECHANGED applies the new style now; NOMOVE, NOSIZE and NOZORDER make the
            // zero position, size and insert-after arguments ignored.
            WinAPI.SetWindowPos(hWnd, 0, 0, 0, 0, 0,
                SWP_NOMOVE | WinAPI.SWP_NOSIZE | WinAPI.SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
