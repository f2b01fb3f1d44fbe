/*
 * Exports the gallery's selection to a folder the user picks. After the main window loads, the
 * command binds to the gallery's selection manager and builds an Export over it. Through a
 * dispatched handler it listens for IsAnySelection changes, which set whether it can run. Running
 * it records an export action in the gallery's information container, opens the folder chooser at
 * the last used export folder, and saves the chosen folder back to the setup.
 */
namespace Telvivel.Commands
{
	using BL;
	using BLCommon;
	using NewBL;
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;
	using Usuals;
	using VM;
	using VM.Services_UI;
	using Telvivel.Services_UI;

	public class ExportCommand : ICommand
	{
		#region Properties

		private bool mCanExecute;

		private Export mCommandExport;
		/// <summary>
		/// Kept so the same dispatched delegate can be removed from the manager it was added to.
		/// </summary>
		private PropertyChangedEventHandler mSelectionManagerPropertyChanged;

		private App TheApp { get; set; }
		public ISelectionManager SelectionManager { get; set; }
		private MainWindow MainWindow { get; set; }

		#endregion

		#region ICommand

		public ExportCommand()
		{
			TheApp = Application.Current as App;
			if (TheApp == null) return;
			MainWindow = TheApp?.MainWindow as MainWindow;
			if (MainWindow == null) return;
			mSelectionManagerPropertyChanged = EventTools.PropertyChangedEventHandlerDispatched(new EventHandler<PropertyChangedEventArgs>(SelectionManagerPropertyChanged));
			MainWindow.Loaded += MainWindow_Loaded;
		}

		public bool CanExecuteCommand
		{
			get
			{
				return mCanExecute;
			}
			set
			{
				if (mCanExecute != value)
				{
					mCanExecute = value;
					NotifyCanExecuteChanged();
				}
			}
		}

		public bool CanExecute(object _parameter)
		{
			return CanExecuteCommand;
		}

		public void Execute(object _parameter)
		{
			ISelectFolder folder_services = new FolderServices();

			string chosen_folder;

			IExportDBL export_dbl = TheApp.DataFramework.ExportDBL;
			INewBL_Export export_bl = TheApp.DataFramework.ExportBL;
			if (export_bl == null) return;
			ISetup setup = TheApp.DataFramework.Setup;

			if (setup == null) return;
			GalleryViewModel gvm = MainWindow.GalleryViewControl.DataContext as GalleryViewModel;

			IAction export_action = VM.InformationContainer.CreateExportAction();
			if (export_action != null) gvm?.InformationContainer.AddInformation(export_action);
			
			// The starting folder comes from the setup, and the NAME_NOT_AVAILABLE string comes
			// from the app resources.
			var initial_folder = setup.LastExportFolder;
			var name_not_available = TheApp.TryFindResource("NAME_NOT_AVAILABLE") as string;

			Exporter.Execute(folder_services, initial_folder, name_not_available, out chosen_folder, export_dbl, export_bl, export_action);
			// A null chosen folder leaves the stored last export folder unchanged.
			if (chosen_folder != null) setup.LastExportFolder = chosen_folder;
		}

		public event EventHandler CanExecuteChanged;

		#endregion

		#region Public Methods

		/// <summary>
		/// Swaps the selection manager. The old manager loses the handler and the Export is
		/// dropped. A null manager leaves the command without either, and a new manager gets a
		/// fresh Export and the handler. Passing the current manager does nothing, so the handler
		/// is never added twice.
		/// </summary>
		public void UpdateSelectionManager(ISelectionManager _new_selection_manager)
		{
			if (SelectionManager == _new_selection_manager) return;

			Exporter = null;
			if (SelectionManager != null) SelectionManager.PropertyChanged -= mSelectionManagerPropertyChanged;
			SelectionManager = null;

			if (_new_selection_manager == null) return;

			SelectionManager = _new_selection_manager;
			Exporter = new Export(SelectionManager);

			SelectionManager.PropertyChanged += mSelectionManagerPropertyChanged;
		}


		#endregion

		#region Private Methods

		private void NotifyCanExecuteChanged()
		{
			if (CanExecuteChanged != null) CanExecuteChanged(this, new EventArgs());
		}

		#endregion
		#region Private Event Handlers
		
		private void SelectionManagerPropertyChanged(System.Object _sender, PropertyChangedEventArgs _e)
		{
			// Only IsAnySelection is acted on; other property names, and senders that are not
			// selection managers, are ignored.
			var selection_manager = EventTools.SenderEvaluate<VM.ISelectionManager>(_sender);
			if (selection_manager != null)
			switch (_e.PropertyName)
			{
				case "IsAnySelection": CanExecuteCommand = selection_manager.IsAnySelection; break;
			}
		}
		#endregion
		#region Private Properties

		private VM.Export Exporter
		{
			get { return mCommandExport; }
			set { if (value != mCommandExport) mCommandExport = value; }
		}

		#endregion
		#region Event Handlers

		private void MainWindow_Loaded(object _sender, RoutedEventArgs _e)
		{
			ISelectionManager selection_manager = (MainWindow?.GalleryViewControl?.DataContext as GalleryViewModel)?.SelectionManager;
			UpdateSelectionManager(selection_manager);
		}

		#endregion
	}
}
