using System.Threading;

namespace Usuals
{
  /// <summary>
  /// Counts the live instances of T: one more when built, one less when finalized.
  /// </summary>
  public abstract class InstanceCounter<T>
  {
    private static int mInstanceCount;

    protected InstanceCounter()
    {
      Interlocked.Increment(ref mInstanceCount);
    }

    ~InstanceCounter()
    {
      Interlocked.Decrement(ref mInstanceCount);
    }

    public static int InstanceCount
    {
      get { return mInstanceCount; }
    }
  }
}
