/*
 * Closes the main window's work area after clearing the opened patient and plan held by the
 * gallery view model. Nothing happens when the application or the main window is not of the
 * expected type.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows;
	using System.Windows.Input;
	using VM;

	public class CloseWACommand : ICommand
	{
		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			var app = Application.Current as App;
			if (app == null) return;

			var win = Application.Current.MainWindow as MainWindow;
			if (win != null)
			{
				var gvm = app.GalleryViewModel;
				if (gvm != null)
				{
					gvm.SetOpenedPatient(null);
					gvm.SetOpenedPlan(null);
				}

				win.CloseWA();
			}
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		#region ICommand

		public CloseWACommand()
		{ }

		#endregion
	}
}
