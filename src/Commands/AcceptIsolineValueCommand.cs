/*
 * Pushes an isoline value edited in the viewer into the business layer: the command takes the
 * isoline view model as its parameter and passes its value, its data object and the application's
 * isoline setup to the plan service.
 */
namespace Telvivel.Commands
{
	using BL;
	using System;
	using System.Windows;
	using System.Windows.Input;
	using VM.ViewerViewModel;

	public class AcceptIsolineValueCommand : ICommand
	{
		#region Properties

		protected App TheApp { get; set; }

		#endregion

		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public AcceptIsolineValueCommand()
		{
			TheApp = Application.Current as App;
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			if (TheApp == null) return;

			IIsoline_VM isoline_value_wa = _parameter as IIsoline_VM;
			if (isoline_value_wa == null) return;

			// The plan service is reached through its isoline interface by a cast.
			IIsolineBL isoline_bl = TheApp?.DataFramework?.PlanDBL as IIsolineBL;
			var isoline_setup = TheApp?.DataFramework?.IsolineSetupDM;

			isoline_bl.SetIsolineValue(isoline_value_wa.Value, isoline_value_wa.DataObject, isoline_setup);
		}

		#endregion
	}
}
