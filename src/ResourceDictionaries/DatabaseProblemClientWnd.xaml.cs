using System.Windows;

namespace Telvivel.ResourceDictionaries
{
    /// <summary>
    /// Tells a client that it runs without its server's database.
    /// </summary>
    public partial class DatabaseProblemClientWnd : Window
    {
        public DatabaseProblemClientWnd()
        {
            InitializeComponent();
        }
    }
}
