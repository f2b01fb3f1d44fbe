/*
 * Base for view models that raises PropertyChanged; when no name is given, the compiler supplies
 * the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VM
{
  /// <summary>
  /// A view model that tells its view of its changes.
  /// </summary>
  public abstract class ViewModelBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged([CallerMemberName] string _property_name = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_property_name));
    }

    protected void SetField<T>(ref T _field, T _value, [CallerMemberName] string _property_name = "")
    {
      // Compares with object.Equals, so setting the current value again raises no notice.
      if (!Equals(_field, _value))
      {
        _field = _value;
        NotifyPropertyChanged(_property_name);
      }
    }
  }
}
