using System.Windows;
using PCMigration.Model;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// A dialog with a title, a text and the buttons whose texts the message sets; ShowDialog
    /// returns true for the positive button and false for the negative one.
    /// </summary>
    public partial class PopupDialog : Window
    {
        public PopupDialog(Window owner, PopupMsg msg)
        {
            InitializeComponent();

            // MainWindow builds one before it is shown itself, and only a shown window can be an
            // owner; without one the dialog is centred on the screen.
            if (owner != null && owner.IsVisible)
            {
                this.Owner = owner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            this.txtTitle.Text = msg.Title;
            this.txtContent.Text = msg.Content;
            this.btnPositive.Content = msg.PositiveMsg;
            this.btnNegative.Content = msg.NegativeMsg;
            this.txtTitle.Visibility = string.IsNullOrEmpty(msg.Title) ? Visibility.Collapsed : Visibility.Visible;
            this.btnPositive.Visibility = string.IsNullOrEmpty(msg.PositiveMsg) ? Visibility.Collapsed : Visibility.Visible;
            this.btnNegative.Visibility = string.IsNullOrEmpty(msg.NegativeMsg) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnPositive_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnNegative_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
