/*
 * Decides whether the folders setup command may run, and tracks the app's data framework to do so.
 * The constructor subscribes to the app's property changes; whenever DataFramework is replaced,
 * the handler moves from the old framework to the new one. The command is enabled only when a
 * setup service exists, no predefined watch folder is set, and the framework is neither stopping
 * nor resetting. Changes to IsStopping or IsResetting raise CanExecuteChanged.
 */
namespace Telvivel.Commands
{
	using BL;
	using System;
	using System.ComponentModel;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;
	using Usuals;

	public partial class FoldersSetupCommand : ICommand
	{
		/// <summary>
		/// Holds the dispatched wrapper so it can be unsubscribed from the previous framework.
		/// </summary>
		private PropertyChangedEventHandler mDataFrameworkPropertyChanged;

		#region ICommand

		public FoldersSetupCommand()
		{
			TheApp = Application.Current as App;
			TheApp.PropertyChanged += TheApp_PropertyChanged;

			RegisterToDataFramework(TheApp.DataFramework);
		}

		public bool CanExecute(object _parameter)
		{
			if (TheApp?.DataFramework?.SetupBL == null) return false;

			return !DataFramework.SetupBL.IsPredefinedFolderToWatch() && !DataFramework.IsStopping && !DataFramework.IsResetting;
		}

		public event EventHandler CanExecuteChanged;

		#endregion

		#region Private Properties

		private App TheApp { get; set; }
		private BL.IDataFramework DataFramework { get; set; }

		#endregion
		#region Event Handlers

		private void Data_framework_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
		{
			if (!(_sender is BL.IDataFramework)) return;

			var p_name = _e.PropertyName;
			if (p_name == "IsStopping" || p_name == "IsResetting") CanExecuteChanged?.Invoke(this, new EventArgs());
		}

		#endregion
		
		private void RegisterToDataFramework(BL.IDataFramework _data_framework)
		{
			// Detaching first means a framework that has been replaced no longer drives this
			// command.
			if (DataFramework != null) DataFramework.PropertyChanged -= mDataFrameworkPropertyChanged;

			DataFramework = _data_framework;

			if (DataFramework != null)
			{
				mDataFrameworkPropertyChanged = EventTools.PropertyChangedEventHandlerDispatched(new EventHandler<PropertyChangedEventArgs>(Data_framework_PropertyChanged));
				DataFramework.PropertyChanged += mDataFrameworkPropertyChanged;
			}
		}

		private void TheApp_PropertyChanged(object _sender, PropertyChangedEventArgs _e)
		{
			var app = _sender as App;
			if (app == null) return;

			if (_e.PropertyName == "DataFramework") RegisterToDataFramework(app.DataFramework);
		}

		private void DataFramework_DataframeClosed() { TheApp.UpdateDomainDM(); }
		
		private async Task DataFramework_DataframeClosing()
		{
			await TheApp.DataFramework.PauseAsync();
		}
	}
}
