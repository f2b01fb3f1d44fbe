/*
 * A license window that reads an activation key and passes it to the ILicenseWizard_VM held in its
 * DataContext. Validation runs when Validate is clicked, and again each time the window becomes
 * visible, using the view model's own ActivationKey. The offline path hides this window and shows
 * OfflineValildationWnd with the same DataContext. On OK it forwards that dialog's activation and
 * computer keys to SetAndValidateLicense, then reopens this window modally. Pressing Escape closes
 * the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Telvivel.Controls;

namespace Telvivel.ResourceDictionaries
{
    public partial class LicenseWizardWnd : Window
    {
        public LicenseWizardWnd()
        {
            InitializeComponent();
            // Appends the product name and version in parentheses to the title set in XAML.
            Title = string.Format("{0} ({1} {2})", Title, Globals.ProductName, Globals.Version);
            KeyDown += LicenseWizardWnd_KeyDown;
            IsVisibleChanged += LicenseWizardWnd_IsVisibleChanged;
        }
        public string Email
        {
            get;
            private set;
        }


        public string ActivationKey
        {
            get;
            private set;
        }

        private void OnClose( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
            Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
            e.Handled = true;
        }

        private void LicenseWizardWnd_KeyDown( object sender, KeyEventArgs e )
        {
            switch ( e.Key )
            {
                case Key.Escape:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Throws if the DataContext is not an ILicenseWizard_VM.
        /// </summary>
        private void Validate_Button_Click( object sender, RoutedEventArgs e )
        {
            var view_model = DataContext as VM.ILicenseWizard_VM;
            if( view_model == null )
                throw new NullReferenceException();

            // The typed key is kept in the public ActivationKey property, so it stays readable
            // after validation.
            ActivationKey = ActivationKeyTextBox.Text;

            view_model.ValidateLicense( ActivationKey );
        }

        private void OpenOfflineValidation_Click( object sender, RoutedEventArgs e )
        {
            OfflineValildationWnd dlg = new OfflineValildationWnd();
            dlg.DataContext = DataContext;

            dlg.CenterInWindow( this );
            // The window is hidden rather than closed so that ShowDialog can reopen it afterwards.
            // Becoming visible again fires IsVisibleChanged, which revalidates the view model's
            // key, including after a Cancel.
            Hide();
            if( dlg.ShowDialog() == true )
            {
                ( DataContext as VM.ILicenseWizard_VM )?.SetAndValidateLicense( dlg.ActivationKey.Text, dlg.ComputerKey.Text );
            }
            ShowDialog();
        }

        private void LicenseWizardWnd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                var view_model = DataContext as VM.ILicenseWizard_VM;
                if (view_model == null)
                    throw new NullReferenceException();

                view_model.ValidateLicense(view_model.ActivationKey);
            }
        }
    }
}
