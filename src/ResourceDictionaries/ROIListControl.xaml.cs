/*
 * A user control around a scroller; Reset scrolls it back to the start of its content.
 */
using System.Windows.Controls;

namespace Telvivel.ResourceDictionaries
{
	/// <summary>
	/// Interaction logic for ROIListControl.xaml
	/// </summary>
	public partial class ROIListControl : UserControl
	{
		public ROIListControl()
		{
			InitializeComponent();
		}

        public void Reset()
        {
            Scroller.ScrollToHome();
        }
    }
}
