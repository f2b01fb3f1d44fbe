/*
 * Adds a new isoline to the isoline setup when run with a plan. The isoline is built by the setup
 * factory and given the plan's dose units when the plan service reports them, no value yet, and
 * white as its color. It is then appended to the setup data model.
 */
namespace Telvivel.Commands
{
	using BL;
	using DM;
	using System;
	using System.Windows;
	using System.Windows.Input;

	public class AddIsolineCommand : ICommand
	{
		#region Private Properties

		private App TheApp { get; set; }

		#endregion

		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add{ }
			remove { }
		}
		
		public AddIsolineCommand()
		{
			TheApp = Application.Current as App;
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			if (_parameter is IPlan)
			{
				var plan = _parameter as IPlan;

				var new_isoline = CreateNewIsoline(plan);

				IIsolineSetupDM isoline_dm = TheApp?.DataFramework?.IsolineSetupDM;
				// Without a setup model the newly built isoline is dropped.
				if (isoline_dm == null) return;
				isoline_dm.AddIsoline(new_isoline);
			}
		}

		#endregion

		#region Private Methods

		private IIsolineDM CreateNewIsoline(IPlan _plan)
		{
			IIsolineSetupDMFactory isoline_factory = TheApp?.DataFramework?.IsolineSetupDMFactory;
			IIsolineDM new_isloine = isoline_factory?.CreateIsolineDM();
			if (new_isloine != null)
			{
				IPlanDBL plan_dbl = TheApp?.DataFramework?.PlanDBL;
				var plan_units = plan_dbl?.GetPlanDoseUnits(_plan);

				// The units keep the factory default when the plan has no dose units.
				if (plan_units != null) new_isloine.Units = plan_units.Value;
				new_isloine.Value = null;
				new_isloine.Color = System.Drawing.Color.White;
			}
			return new_isloine;
		}

		#endregion
	}
}
