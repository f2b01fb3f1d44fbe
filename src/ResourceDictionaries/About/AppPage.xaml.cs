/*
 * Code-behind for an about page. Its hyperlinks open their URI through Process.Start, and its
 * license and user manual buttons call AcquireLicense and OpenUserManual on the running App
 * instance.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Telvivel.ResourceDictionaries.About
{
	/// <summary>
	/// Interaction logic for AppPage.xaml
	/// </summary>
	public partial class AppPage : Page
	{
		public AppPage()
		{
			InitializeComponent();
		}

		private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
			Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
			// Marking the event handled keeps elements further up the route from processing the
			// same navigation request.
			e.Handled = true;
		}

		/// <summary>
		/// This assumes Application.Current is an App; any other application type makes the cast
		/// null and the call throws.
		/// </summary>
		private void License_Click( object sender, RoutedEventArgs e )
		{
			( Application.Current as App ).AcquireLicense();
		}

		private void UserManual_Click( object sender, RoutedEventArgs e )
		{
			( Application.Current as App ).OpenUserManual();
			e.Handled = true;
		}
	}
}
