/*
 * Toggles the visibility of regions of interest in the image viewer and stores the new setting in
 * the setup service. After the main window loads, it subscribes to data context changes of the
 * viewer control. It becomes executable when the new view model has regions to display. Hiding the
 * regions also closes the region list when that list is open.
 */
namespace Telvivel.Commands
{
	using BL;
	using System;
	using System.Windows;
	using System.Windows.Input;

	public class ShowROIsCommand : ICommand
	{
		#region Properties

		private bool mCanExecute;

		MainWindow MainWindow { get; set; }
		public event EventHandler CanExecuteChanged;

		#endregion

		#region ICommand

		public ShowROIsCommand()
		{
			var app = Application.Current as App;
			if (app == null) return;
			MainWindow = app?.MainWindow as MainWindow;
			if (MainWindow == null) return;

			MainWindow.Loaded += MainWindow_Loaded;
		}

		public bool CanExecute(object _parameter)
		{
			return CanExecuteCommand;
		}

		public void Execute(object _parameter)
		{
			ISetupBL setup_bl = (Application.Current as App)?.DataFramework?.SetupBL;
			VM.ViewerViewModel.ImageView_VM image_vm = GetImageViewModel();

			if (image_vm == null || setup_bl == null) return;

			// The new state is the inverse of what the viewer currently shows; the setup service
			// is updated before the viewer.
			var rois_visible = !image_vm.ROIServices.AreROIsVisible;

			setup_bl.SetROIsVisible(rois_visible);

			image_vm.ROIServices.ChangeROIsVisibility(rois_visible);

			/// ROIServices.AreROIsVisible could be modified in Command Execute above
			if (!image_vm.ROIServices.AreROIsVisible &&
				image_vm.ROIServices.ROIListVisibility == VM.ViewerViewModel.Visibility.Visible
				) (new VM.Commands.ToggleROIsListCommand()).Execute(image_vm);
		}

		#endregion

		#region Private Properties

		private bool CanExecuteCommand
		{
			get { return mCanExecute; }
			set
			{
				if (mCanExecute != value)
				{
					mCanExecute = value;
					NotifyCanExecuteChanged();
				}
			}
		}

		#endregion
		#region Private Methods

		private void DataContextChanged(object _sender, System.Windows.DependencyPropertyChangedEventArgs _e)
		{
			var image_vm = GetImageViewModel();
			
			// When the new data context has no region services, the previous flag is kept.
			if (image_vm?.ROIServices != null) CanExecuteCommand = image_vm.ROIServices.AreROIsToDisplay;
		}

		private VM.ViewerViewModel.ImageView_VM GetImageViewModel()
		{
			return MainWindow?.WA?.ViewControl?.DataContext as VM.ViewerViewModel.ImageView_VM;
		}

		#endregion
		#region Private EventHandlers

		private void MainWindow_Loaded(object _sender, RoutedEventArgs _e)
		{
			var view_user_control = MainWindow?.WA.ViewControl;
			if (view_user_control != null) view_user_control.DataContextChanged += DataContextChanged;
		}

		private void NotifyCanExecuteChanged()
		{
			// Raised only from the setter, after a real change.
			if (CanExecuteChanged != null) CanExecuteChanged(this, new EventArgs());
		}

		#endregion
	}
}
