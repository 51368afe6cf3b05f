using System;
using System.Windows;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// The title bar's menu: one window, shown by MainWindow and hidden again when it loses focus.
    /// Once closed, the next GetInstance makes a new one.
    /// </summary>
    public partial class PopMenuItem : Window
    {
        private static PopMenuItem instance = null;

        private PopMenuItem()
        {
            InitializeComponent();
            Closed += (sender, e) => instance = null;
        }

        public static PopMenuItem GetInstance()
        {
            if (instance == null)
            {
                instance = new PopMenuItem();
            }
            return instance;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            About about = new About();
            about.Owner = this.Owner;
            about.ShowDialog();
        }
    }
}
