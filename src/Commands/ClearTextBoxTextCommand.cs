/*
 * Empties a text box: the one passed as the parameter, or else the gallery's search box in the
 * main window.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class ClearTextBoxTextCommand : ICommand
	{
		#region ICommand

		public ClearTextBoxTextCommand()
		{ }

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			TextBox search_box = _parameter as TextBox;
			if (search_box == null) search_box = ((Application.Current as App)?.MainWindow as MainWindow).GalleryViewControl.Search_Box;

			// A disabled box keeps its text, so clearing depends on the box being enabled.
			if (search_box != null && search_box.IsEnabled) search_box.Text = "";
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		#endregion
	}
}
