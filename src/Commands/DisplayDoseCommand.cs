/*
 * Toggles dose drawing in the image viewer and stores the new state in the setup service. Whether
 * the command can run depends on whether the viewer's current view model has a dose to display.
 * Once the main window has loaded, the command listens for data context changes on the viewer
 * control and recomputes this flag. It raises CanExecuteChanged only when the flag flips.
 */
namespace Telvivel.Commands
{
	using BL;
	using System;
	using System.Windows;
	using System.Windows.Input;
	using Usuals;
	using VM;

	public class DisplayDoseCommand : ICommand
	{
		#region Public Properties
		
		/// <summary>
		/// The setter raises CanExecuteChanged only on a real change, so assigning the same value
		/// again stays silent.
		/// </summary>
		public bool CanExecuteCommand
		{
			get => mCanExecute;
			set
			{
				if(mCanExecute != value)
				{
					mCanExecute = value;
					NotifyCanExecuteChanged();
				}
			}
		}

		#endregion

		#region Constructor

		public DisplayDoseCommand()
		{
			var app = Application.Current as App;
			if (app == null) return;

			MainWindow = app?.MainWindow as MainWindow;
			if (MainWindow == null) return;

			MainWindow.Loaded += MainWindow_Loaded;
		}

		#endregion

		#region ICommand Handling

		public bool CanExecute(object _parameter) => CanExecuteCommand;

		public void Execute(object _parameter)
		{
			ISetupBL setup_bl = (Application.Current as App)?.DataFramework?.SetupBL;

			var image_vm = GetImageViewModel();
			var dose_srvs = image_vm?.DoseServices;
			
			if (image_vm == null || setup_bl == null || dose_srvs == null) return;

			// ToggleState flips the current drawing state. The result is applied to the view
			// model, and only then is the dose services' value read back and saved to the setup
			// service.
			var toggled_dose_state = dose_srvs.DoseDrawing.ToggleState<VM.ViewerViewModel.DoseDrawing>();
			image_vm.ChangeDoseDrawing(toggled_dose_state);

			setup_bl.SetDoseDrawing((int)dose_srvs.DoseDrawing);
		}

		public event EventHandler CanExecuteChanged;

		#endregion
		#region Privtae Methods
		
		private VM.ViewerViewModel.ImageView_VM GetImageViewModel()
		{
			return MainWindow?.WA?.ViewControl?.DataContext as VM.ViewerViewModel.ImageView_VM;
		}

		private bool IsAnyPresenatableDose()
		{
			var dose_srvs = GetImageViewModel()?.DoseServices;
			if (dose_srvs == null) return false;

			return dose_srvs.IsDoseToDisplay;
		}
		#endregion
		#region Private Event Handlers

		private void MainWindow_Loaded(object _sender, RoutedEventArgs _e)
		{
			var view_user_control = MainWindow?.WA.ViewControl;
			if (view_user_control != null) view_user_control.DataContextChanged += DataContextChanged;
		}

		private void DataContextChanged(object _sender, System.Windows.DependencyPropertyChangedEventArgs _e)
		{
			CanExecuteCommand = IsAnyPresenatableDose();
		}

		private void NotifyCanExecuteChanged()
		{
			if (CanExecuteChanged != null) CanExecuteChanged(this, new EventArgs());
		}

		#endregion
		#region Private Fields and Properties

		private bool mCanExecute;
		private MainWindow MainWindow { get; set; }
		#endregion
	}
}
