using System;

namespace Usuals
{
  public static class EnumTools
  {
    /// <summary>
    /// The next declared value of the enum, wrapping from the last one to the first.
    /// </summary>
    public static T ToggleState<T>(this T _value) where T : struct, Enum
    {
      T[] values = (T[])Enum.GetValues(typeof(T));
      int index = Array.IndexOf(values, _value);

      return values[(index + 1) % values.Length];
    }
  }
}
