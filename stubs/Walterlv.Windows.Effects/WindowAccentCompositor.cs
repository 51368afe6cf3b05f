// Stand-in for the third-party window-effect class WindowAccentCompositor, which is not served here.
// Written from its two callers (MainWindow, DragMoveExtention): while enabled it shows Color as the
// window's background, and disabling it clears that background. The blur itself belongs to the
// operating system's renderer and is not rebuilt.
namespace Walterlv.Windows.Effects
{
    using System.Windows;
    using System.Windows.Media;

    public class WindowAccentCompositor
    {
        private readonly Window window;
        private bool isEnabled;

        public WindowAccentCompositor(Window window)
        {
            this.window = window;
        }

        public Color Color { get; set; }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                this.isEnabled = value;
                this.window.Background = value ? new SolidColorBrush(this.Color) : null;
            }
        }
    }
}
