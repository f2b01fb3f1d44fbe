/*
 * Code-behind for a resource dictionary that handles an Expander's Collapsed event: it looks up
 * the floating header that HeaderPersister keeps for the collapsed group, takes it out of the
 * list's adorner layer and scrolls the group into view, so the layout updates without waiting for
 * the next scroll.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Automation.Peers;

namespace Telvivel.HeaderPersisterNameSpace
{
  /// <summary>
  /// Interaction logic for AllDataVmDataTemplate.xaml
  /// </summary>
  public partial class AllDataObjectsHeaderExpander : ResourceDictionary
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
        // Both sides are typed object, so == compares references: only the very object used as the
        // group's Name matches, not an equal copy.
        if (expander.DataContext == data_context.Name)
        {
          pair.Value.TryGetTarget(out adorner);
          HeaderPersister.RemoveAddorner(adorner_layer, adorner, key);  
          list_view.ScrollIntoView(data_context);
          // Returning right after RemoveAddorner is required, since it removes an entry from the
          // dictionary this loop enumerates and continuing would throw.
          return;
        }
      }
    }
  }
}
