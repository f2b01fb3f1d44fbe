using System.Windows;

namespace Telvivel.ResourceDictionaries
{
    /// <summary>
    /// Tells a server that its database cannot be used; true asks to create it again.
    /// </summary>
    public partial class DatabaseProblemWnd : Window
    {
        public DatabaseProblemWnd()
        {
            InitializeComponent();
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
