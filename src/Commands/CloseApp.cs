/*
 * Shuts the application down when run; the command is always executable and raises no change
 * events.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	public class CloseApp : ICommand
	{
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			(Application.Current as App)?.Shutdown();
		}

		#region ICommand

		public CloseApp()
		{ }

		#endregion
	}
}
