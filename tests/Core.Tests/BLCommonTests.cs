/*
 * Checks the command-line parser and the path helper: a switch gathers every value that follows
 * each of its occurrences up to the next switch, a quoted path with spaces stays one value, and a
 * separator is appended to a path only when it is missing, with null passing through.
 */
using System.IO;
using System.Linq;
using BLCommon;
using Xunit;

namespace Core.Tests
{
  public class BLCommonTests
  {
    [Fact]
    public void SwitchCollectsItsValuesAndAnAbsentOrEmptySwitchIsEmpty()
    {
      var args = new Arguments(new[] { "app.exe", "-scan", "one", "-other", "-scan", "two" });

      Assert.Equal(new[] { "one", "two" }, args["scan"]);
      Assert.Empty(args["uninstall"]);
      Assert.Empty(args["other"]);
      Assert.Empty(new Arguments(new[] { "app.exe", "-scan" })["scan"]);
    }

    [Fact]
    public void CommandLineKeepsAQuotedFolderWhole()
    {
      // The quoted program path is followed by two spaces, and the quoted folder must come back
      // whole and without its quotes.
      var args = new Arguments("\"C:\\Program Files\\app.exe\"  -scan \"D:\\My Data\\CT\" -uninstall true");

      Assert.Equal(new[] { "D:\\My Data\\CT" }, args["scan"]);
      Assert.NotEmpty(args["uninstall"]);
    }

    [Fact]
    public void EndPathBySeparatorAddsOnlyAMissingSeparator()
    {
      string separator = Path.DirectorySeparatorChar.ToString();

      Assert.Equal("data" + separator, FileCommon.EndPathBySeparator("data"));
      Assert.Equal("data" + separator, FileCommon.EndPathBySeparator("data" + separator));
      Assert.Null(FileCommon.EndPathBySeparator(null));
    }
  }
}
