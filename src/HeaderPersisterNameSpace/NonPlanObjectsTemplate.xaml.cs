/*
 * Code-behind for a resource dictionary whose Expander Collapsed handler finds the floating header
 * HeaderPersister holds for that group, removes it from the scroll content's adorner layer and
 * brings the group back into view, so the header layout changes at once instead of on the next
 * scroll.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Input;

namespace Telvivel.HeaderPersisterNameSpace
{
  /// <summary>
  /// Interaction logic for NonPlanObjectsTemplate.xaml
  /// </summary>
  public partial class NonPlanObjectsHeaderExpander : ResourceDictionary
  {
    public void Expander_Collapsed(object sender, RoutedEventArgs e)
    {
      // code from HeaderPersister.OnScrollChanged is adjusted and used here to 
      // instantly adjust header layout for floating header when expander is collapsed
      Expander expander = sender as Expander;

      var scroll_viewer = expander.FindParent<ScrollViewer>();

      if (scroll_viewer == null)
      {
        return;
      }

      // The ListBox is used only for ScrollIntoView once a matching header has been removed.
      var list_view = expander.FindParent<ListBox>();

      var scroll_content_presenter = scroll_viewer.Template.FindName("PART_ScrollContentPresenter", scroll_viewer)
        as ScrollContentPresenter;

      var adorner_layer = scroll_content_presenter?.AdornerLayer;

      if (adorner_layer == null)
      {
        return;
      }
      HeaderAdorner adorner = null;
      foreach (var pair in HeaderPersister.CurrentGroupItem)
      { 
        var key = pair.Key;
        CollectionViewGroup data_context = key.DataContext as CollectionViewGroup;
        // The comparison is on object references, so the expander's DataContext must be the same
        // instance the group uses as its Name.
        if (expander.DataContext == data_context.Name)
        {
          pair.Value.TryGetTarget(out adorner);
          HeaderPersister.RemoveAddorner(adorner_layer, adorner, key);
          list_view.ScrollIntoView(data_context);
          // Return immediately: RemoveAddorner has removed an entry from the dictionary being
          // enumerated, and moving to the next pair would throw.
          return;
        }
      }
    }

  }
}
