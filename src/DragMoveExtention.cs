/*
 * Gives any WPF window a drag-to-move helper that hands the drag to the system's move command and
 * raises static events around it. DragAndMove checks that the left mouse button is down, gets the
 * window handle, and DragAndMoveInner sends the move and button-up messages in sequence. When
 * acrylic is not supported, the accent effect is switched off during the move and back on
 * afterwards.
 */
namespace PCMigration
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Walterlv.Windows.Effects;

    public static class DragMoveExtention
    {
        /// <summary>
        /// Sent as the wParam of WM_SYSCOMMAND so the system starts moving the window under the
        /// mouse.
        /// </summary>
        public const int SC_MOVE = 0xF012;
        public const int WM_SYSCOMMAND = 274;
        public const int WM_LBUTTONUP = 514;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Static, so handlers from every window share these two events; the sender passed is the
        /// window handle, not the Window.
        /// </summary>
        public static event EventHandler DragAndMoveStarted;
        public static event EventHandler DragAndMoveEnded;

        private static void DragAndMoveInner(IntPtr hwnd, Window window, bool isSupportAcrylic)
        {
            // 主窗口设置效果
            WindowAccentCompositor compositor = new WindowAccentCompositor(window);
            if (!isSupportAcrylic)
            {
                compositor.Color = Color.FromArgb(183, 250, 250, 250);
                compositor.IsEnabled = false;
            }
            // SendMessage waits until the window has handled each message, so the started and
            // ended events bracket the whole move.
            OnDragAndMoveStarted(hwnd);
            SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)SC_MOVE, IntPtr.Zero);
            SendMessage(hwnd, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
            OnDragAndMoveEnded(hwnd);
            if (!isSupportAcrylic)
            {
                compositor.Color = Color.FromArgb(183, 250, 250, 250);
                compositor.IsEnabled = true;
            }
        }

        private static void OnDragAndMoveStarted(object sender)
        {
            if (DragAndMoveStarted != null)
            {
                DragAndMoveStarted(sender, EventArgs.Empty);
            }
        }

        private static void OnDragAndMoveEnded(object sender)
        {
            if (DragAndMoveEnded != null)
            {
                DragAndMoveEnded(sender, EventArgs.Empty);
            }
        }

        public static void DragAndMove(this Window window, bool isSupportAcrylic)
        {
            // Called on every MouseMove, so the button check stops the window from moving when the
            // mouse merely passes over it.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragAndMoveInner(new WindowInteropHelper(window).Handle, window, isSupportAcrylic);
            }
        }
    }
}
