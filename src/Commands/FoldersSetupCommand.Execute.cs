namespace Telvivel.Commands
{
	using System.Collections.Generic;
	using System.Linq;
	using BLCommon;
	using Telvivel.ResourceDictionaries;

	public partial class FoldersSetupCommand
	{
		/// <summary>
		/// Shows the folders to watch. On OK the running scan stops, the folders are saved to the
		/// setup, and the data are loaded again from them.
		/// </summary>
		public async void Execute(object _parameter)
		{
			var setup = TheApp?.DataFramework?.Setup;
			if (setup == null) return;

			setup.GetFoldersToWatch(out IList<FolderInfo> folders);
			var dialog = new FoldersSetupWnd(folders?.Select(folder => folder.Path) ?? Enumerable.Empty<string>()) { Owner = TheApp.MainWindow };
			if (dialog.ShowDialog() != true) return;

			await DataFramework_DataframeClosing();
			setup.SetFoldersToWatch(dialog.Folders.Select(path => new FolderInfo { Name = System.IO.Path.GetFileName(path.TrimEnd('\\', '/')), Path = path }).ToList());
			TheApp.DataFramework.InitializeFoldersSetup();
			DataFramework_DataframeClosed();
		}
	}
}
