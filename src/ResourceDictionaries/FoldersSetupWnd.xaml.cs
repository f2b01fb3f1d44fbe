/*
 * This dialog edits a copy of the given folder paths. Add appends a folder chosen in the folder
 * dialog, Remove drops the selected entry, and OK closes with DialogResult true so the caller can
 * read Folders.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using BL;
using Telvivel.Services_UI;

namespace Telvivel.ResourceDictionaries
{
    /// <summary>
    /// Lists the folders to watch, to add and remove them.
    /// </summary>
    public partial class FoldersSetupWnd : Window
    {
        public FoldersSetupWnd(IEnumerable<string> _folders)
        {
            InitializeComponent();
            Folders = new ObservableCollection<string>(_folders);
            FolderList.ItemsSource = Folders;
        }

        public ObservableCollection<string> Folders { get; }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string folder = new FolderServices().SelectFolder(null);
            // Paths are compared after FormatFolderPath, so a folder already listed in that form
            // is not added twice; a cancelled dialog gives null and adds nothing.
            if (folder != null && !Folders.Contains(FoldersBL.FormatFolderPath(folder))) Folders.Add(FoldersBL.FormatFolderPath(folder));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Folders.Remove(FolderList.SelectedItem as string);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
