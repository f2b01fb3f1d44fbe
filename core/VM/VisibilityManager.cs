using System;
using System.Collections.Generic;
using System.Linq;
using Usuals;

namespace VM
{
  /// <summary>
  /// The search text, as the words every shown patient must match.
  /// </summary>
  public class VisibilityManager
  {
    private List<string> mParsedFilterWords = new List<string>();

    public event EventHandler<EventTools.AddedEventArgs<object>> FilterTextChanged;

    public IEnumerable<string> ParsedFilterWords
    {
      get { return mParsedFilterWords; }
    }

    /// <summary>
    /// Returns whether a filter applies; raises FilterTextChanged when the words change.
    /// </summary>
    public bool SetFilterText(string _text)
    {
      List<string> words = (_text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
      if (!words.SequenceEqual(mParsedFilterWords))
      {
        mParsedFilterWords = words;
        FilterTextChanged?.Invoke(this, new EventTools.AddedEventArgs<object>(_text));
      }

      return mParsedFilterWords.Count > 0;
    }

    /// <summary>
    /// True when every word occurs, whatever the case, in the patient's name or ID.
    /// </summary>
    public bool PatientFilter(Patient_VM _patient)
    {
      return mParsedFilterWords.All(word =>
        (_patient.Name ?? string.Empty).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 ||
        (_patient.ID ?? string.Empty).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
    }
  }
}
