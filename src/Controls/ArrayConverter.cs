using System;
using System.Globalization;
using System.Windows.Data;

namespace Telvivel.Controls
{
    /// <summary>
    /// Gathers the bound values into one array, as a command parameter.
    /// </summary>
    public class ArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] _values, Type _target_type, object _parameter, CultureInfo _culture)
        {
            return _values.Clone();
        }

        public object[] ConvertBack(object _value, Type[] _target_types, object _parameter, CultureInfo _culture)
        {
            throw new NotSupportedException();
        }
    }
}
