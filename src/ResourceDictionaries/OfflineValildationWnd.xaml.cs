/*
 * A modal dialog whose OK and Cancel handlers set DialogResult to true or false before closing.
 * That value becomes the return value of ShowDialog, which LicenseWizardWnd checks before reading
 * the ActivationKey and ComputerKey text boxes.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Telvivel.ResourceDictionaries
{
    public partial class OfflineValildationWnd : Window
    {
        public OfflineValildationWnd()
        {
            InitializeComponent();
        }
        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
            Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
            e.Handled = true;
        }
        private void OnCancel( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
            Close();
        }

        private void OnOK( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }
    }
}
