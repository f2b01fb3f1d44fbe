/*
 * Writes and removes two per-user registry entries for the running program under
 * HKEY_CURRENT_USER: an uninstall entry whose command runs the program with "-uninstall true", and
 * a folder context-menu verb whose command runs it with "-scan" on the clicked folder. Both
 * entries are keyed by the product name given to the constructor, so UpdateUninstallParameters,
 * UpdateContextMenu and Uninstall act on the same two keys. The executable path is read from the
 * entry assembly each time it is needed.
 */
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace BLCommon
{
  /// <summary>
  /// Keeps the current user's uninstall entry and the folder context-menu entry of the program.
  /// </summary>
  public class ClickOnceHelper
  {
    /// <summary>
    /// The product name is appended directly to these paths, so each must end with a backslash.
    /// </summary>
    private const string mUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
    private const string mContextMenuKey = @"Software\Classes\Directory\shell\";

    /// <summary>
    /// Explorer replaces %1 by the folder the menu was opened on.
    /// </summary>
    private const string mContextMenuCommandFormat = "\"{0}\" -scan \"%1\"";

    /// <summary>
    /// The uninstall switch counts only with a value.
    /// </summary>
    private const string mUninstallCommandFormat = "\"{0}\" -uninstall true";

    private readonly string mPublisherFolder;
    private readonly string mProductName;

    public ClickOnceHelper(string _publisher_folder, string _product_name)
    {
      mPublisherFolder = _publisher_folder;
      mProductName = _product_name;
    }

    private static string ExecutablePath
    {
      // GetEntryAssembly returns null when the process has no managed entry assembly; the path is
      // then null.
      get { return Assembly.GetEntryAssembly()?.Location; }
    }

    public void UpdateUninstallParameters()
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(mUninstallKey + mProductName))
      {
        key.SetValue("DisplayName", mProductName);
        // The publisher is the last folder name of the publisher folder, with trailing separators
        // trimmed first: "C:\Apps\Pub\" gives "Pub". A null folder gives an empty string.
        key.SetValue("Publisher", Path.GetFileName(mPublisherFolder?.TrimEnd('\\', '/')) ?? string.Empty);
        key.SetValue("DisplayIcon", ExecutablePath);
        key.SetValue("UninstallString", string.Format(mUninstallCommandFormat, ExecutablePath));
      }
    }

    public void UpdateContextMenu()
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(mContextMenuKey + mProductName))
      {
        // The key's unnamed default value is the menu text, and the "command" subkey's default
        // value is the command line run for the chosen folder.
        key.SetValue(string.Empty, mProductName);
        key.SetValue("Icon", ExecutablePath);

        using (RegistryKey command = key.CreateSubKey("command"))
        {
          command.SetValue(string.Empty, string.Format(mContextMenuCommandFormat, ExecutablePath));
        }
      }
    }

    public void Uninstall()
    {
      // The false argument means a missing key raises no error, so Uninstall can run twice or
      // before either entry was written.
      Registry.CurrentUser.DeleteSubKeyTree(mUninstallKey + mProductName, false);
      Registry.CurrentUser.DeleteSubKeyTree(mContextMenuKey + mProductName, false);
    }
  }
}
