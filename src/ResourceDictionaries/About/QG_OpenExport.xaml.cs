using System.Windows.Controls;

namespace Telvivel.ResourceDictionaries.About
{
	/// <summary>
	/// A page of the quick guide.
	/// </summary>
	public partial class QG_OpenExport : Page
	{
		public QG_OpenExport()
		{
			InitializeComponent();
		}
	}
}
