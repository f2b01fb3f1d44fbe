/*
 * Activates a tool in an image viewer. The parameter is an object array whose first item is the
 * tool view model and whose second is the image view model. The tool's data object and priority go
 * to the tools manager that the app keeps for that viewer.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows;
	using System.Windows.Input;
	using VM;
	using VM.ViewerViewModel;
	using VM_Tools;

	public class SelectToolCommand : ICommand
	{
		#region Properties

		private App TheApp { get; set; }
		private MainWindow MainWindow { get; set; }

		#endregion

		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public SelectToolCommand()
		{
			TheApp = Application.Current as App;
			if (TheApp == null) return;
			MainWindow = TheApp?.MainWindow as MainWindow;
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			var all_params = (object[])_parameter;
			if (all_params == null) return;

			var image_tool = all_params[0] as ITool_VM;
			var image_vm = all_params[1] as ImageView_VM;

			if (image_tool == null || image_vm == null) return;
			TheApp.GetToolsManager(image_vm)?.SetTool(image_tool.DataObject, image_tool.ToolPriority);
		}

		#endregion
	}
}
