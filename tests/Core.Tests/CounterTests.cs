using System;
using DM;
using Xunit;

namespace Core.Tests
{
  [CollectionDefinition("Counters", DisableParallelization = true)]
  public class CountersCollection
  {
  }

  /// <summary>
  /// Runs alone, so that no other test builds or drops data objects meanwhile.
  /// </summary>
  [Collection("Counters")]
  public class CounterTests
  {
    [Fact]
    public void OpeningAPlanCountsItsLiveObjects()
    {
      var framework = OpeningTests.PopulatedFramework(out long patient);
      GC.Collect();
      GC.WaitForPendingFinalizers();
      int plans = Plan.InstanceCount;
      int doses = Dose.InstanceCount;

      var plan = OpeningTests.Open(framework, patient, "Plan");

      Assert.Equal(plans + 1, Plan.InstanceCount);
      Assert.Equal(doses + 1, Dose.InstanceCount);
      GC.KeepAlive(plan);
    }
  }
}
