using System.Windows;
using System.Windows.Controls;

namespace PCMigration.NewPCManager
{
    /// <summary>
    /// Last new-PC page. What was received (size, apps, settings) is shown by ProDataMangerPage
    /// in the label of this step.
    /// </summary>
    public partial class NewMigrateResult : Page
    {
        public NewMigrateResult()
        {
            InitializeComponent();
        }

        private void ExitBtn(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
