using System.Windows;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// The small tip that PopTipsPageManager shows over the main window.
    /// </summary>
    public partial class TipsPopWindow : Window
    {
        public TipsPopWindow(string text)
        {
            InitializeComponent();
            this.txtTips.Text = text;
        }
    }
}
