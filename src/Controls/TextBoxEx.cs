using System.Windows.Controls;
using System.Windows.Data;

namespace Telvivel.Controls
{
    /// <summary>
    /// A text box whose text is written to its source on demand.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// Writes the text to the bound value. False when the box is bound to nothing or the
        /// text is not a valid value.
        /// </summary>
        public bool UpdateExpresion()
        {
            BindingExpression binding = GetBindingExpression(TextProperty);
            if (binding == null) return false;

            binding.UpdateSource();
            return !binding.HasError;
        }
    }
}
