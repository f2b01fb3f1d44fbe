/*
 * Two commands change the data framework's isoline setup: the first removes the isoline whose view
 * model is passed as parameter, and the second removes all isolines whose value is null.
 */
namespace Telvivel.Commands
{
  using System.Linq;
  using DM;
  using VM.ViewerViewModel;

  public partial class RemoveIsolineCommand
  {
    /// <summary>
    /// Removes the isoline given.
    /// </summary>
    public virtual void Execute(object parameter)
    {
      // A parameter that is not an isoline view model, null included, becomes null here and leaves
      // the setup unchanged.
      var isoline = parameter as IIsoline_VM;
      if (isoline == null) return;

      TheApp?.DataFramework?.IsolineSetupDM.RemoveIsoline(isoline.DataObject);
    }
  }

  public partial class RemoveUnitializedIsolineCommand
  {
    /// <summary>
    /// Removes every isoline that has no value.
    /// </summary>
    public override void Execute(object parameter)
    {
      IIsolineSetupDM setup = TheApp?.DataFramework?.IsolineSetupDM;
      if (setup == null) return;

      // ToList copies the matching isolines first, so RemoveIsoline can change the setup's
      // collection while the loop runs over the copy.
      foreach (IIsolineDM isoline in setup.Isolines.Where(i => i.Value == null).ToList())
      {
        setup.RemoveIsoline(isoline);
      }
    }
  }
}
