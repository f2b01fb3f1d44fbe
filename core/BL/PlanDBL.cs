using System;
using System.Linq;
using DM;

namespace BL
{
  public interface IPlanDBL
  {
    /// <summary>
    /// The units of the plan's dose, null when the plan has none.
    /// </summary>
    DoseUnits? GetPlanDoseUnits(IPlan _plan);
  }

  public interface IIsolineBL
  {
    /// <summary>
    /// Stores the accepted value on the isoline of the setup.
    /// </summary>
    void SetIsolineValue(double? _value, IIsolineDM _isoline, IIsolineSetupDM _isoline_setup);
  }

  public class PlanDBL : IPlanDBL, IIsolineBL
  {
    public DoseUnits? GetPlanDoseUnits(IPlan _plan)
    {
      string units = _plan?.Doses.FirstOrDefault()?.Units;
      if (Enum.TryParse(units, true, out DoseUnits result))
      {
        return result;
      }

      return null;
    }

    public void SetIsolineValue(double? _value, IIsolineDM _isoline, IIsolineSetupDM _isoline_setup)
    {
      _isoline.Value = _value;
    }
  }
}
