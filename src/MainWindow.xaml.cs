using System.Windows;
using VM.ViewerViewModel;

namespace Telvivel
{
    /// <summary>
    /// The gallery, and the working area of the viewer over it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the working area with the viewer given, the placeholder while data load.
        /// </summary>
        public void ShowWA(ImageView_VM _view_model)
        {
            ResetWA(_view_model);
            WA.Visibility = System.Windows.Visibility.Visible;
        }

        public void ResetWA(ImageView_VM _view_model)
        {
            WA.Reset(_view_model, (Application.Current as App)?.DataFramework?.IsolineSetupDM);
        }

        public void CloseWA()
        {
            WA.Reset(null, null);
            WA.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
