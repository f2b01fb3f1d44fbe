/*
 * This draws a data-templated header in the adorner layer over an element, showing the adorner's
 * own DataContext. The header spans the element's width and is pushed down by Top. Callers move it
 * with UpdateLocation, which sets Top and requests a new arrange. ControlHeight reports the height
 * the header needs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Telvivel.HeaderPersisterNameSpace
{
  /// <summary>
  /// A group header floating over its group, at Top below the group's top.
  /// </summary>
  public class HeaderAdorner : Adorner
  {
    private readonly ContentPresenter mPresenter = new ContentPresenter();

    public HeaderAdorner(UIElement _adorned_element)
      : base(_adorned_element)
    {
      // Because the content follows the adorner's DataContext, setting DataContext on the adorner
      // changes what the header shows.
      mPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = this, Path = new PropertyPath(DataContextProperty) });
      AddVisualChild(mPresenter);
    }

    public DataTemplate HeaderTemplate
    {
      get { return mPresenter.ContentTemplate; }
      set { mPresenter.ContentTemplate = value; }
    }

    public double Top { get; set; }

    /// <summary>
    /// The header's height, measured at once so that it is known before layout.
    /// </summary>
    public double ControlHeight
    {
      get
      {
        // The width is the element's and the height is unbounded, so DesiredSize gives the height
        // the template needs at that width.
        mPresenter.Measure(new Size(AdornedElement.RenderSize.Width, double.PositiveInfinity));
        return mPresenter.DesiredSize.Height;
      }
    }

    public void UpdateLocation(double _top)
    {
      Top = _top;
      InvalidateArrange();
    }

    protected override int VisualChildrenCount
    {
      get { return 1; }
    }

    protected override Visual GetVisualChild(int _index)
    {
      return mPresenter;
    }

    protected override Size MeasureOverride(Size _constraint)
    {
      mPresenter.Measure(_constraint);
      return mPresenter.DesiredSize;
    }

    protected override Size ArrangeOverride(Size _final_size)
    {
      // The arrange reuses the height from the last measure and places the header at Top within
      // the element.
      mPresenter.Arrange(new Rect(0, Top, AdornedElement.RenderSize.Width, mPresenter.DesiredSize.Height));
      return _final_size;
    }
  }
}
