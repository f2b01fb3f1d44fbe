/*
 * Flips the Highlighted flag on the poly-lines view model passed as the parameter. Other
 * parameters are ignored, and the command is always executable.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows.Input;

	internal class PolyLinesHighlightCommand : ICommand
	{
		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public PolyLinesHighlightCommand()
		{ }

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			if (_parameter is VM.ViewerViewModel.IPolyLines_VM)
				(_parameter as VM.ViewerViewModel.IPolyLines_VM).Highlighted = !(_parameter as VM.ViewerViewModel.IPolyLines_VM).Highlighted;
		}

		#endregion
	}
}
