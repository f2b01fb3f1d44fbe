/*
 * This builds a slider as the control's only content; it steps through slice indices and is bound
 * two-way to SliceIndex of the data context.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telvivel.Controls
{
    /// <summary>
    /// The slider of the slices of the viewer.
    /// </summary>
    public class FrameSliderControl : UserControl
    {
        public FrameSliderControl()
        {
            // Snapping to ticks one apart lets only whole numbers reach SliceIndex.
            Slider = new Slider { IsSnapToTickEnabled = true, TickFrequency = 1 };
            Slider.SetBinding(RangeBase.ValueProperty, new Binding("SliceIndex") { Mode = BindingMode.TwoWay });
            Content = Slider;
        }

        public Slider Slider { get; }
    }
}
