/*
 * Code-behind whose Expander Collapsed handler removes the floating header HeaderPersister holds
 * for the collapsed group from the adorner layer of the surrounding scroll content and scrolls
 * that group into view, so the stacked headers are laid out again right away.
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
  /// Interaction logic for PlanVmDataTemplate.xaml
  /// </summary>
  public partial class PlanHeaderExpander : ResourceDictionary
  {
    public void Expander_Collapsed(object sender, RoutedEventArgs e)
    {
      // code from HeaderPersister.OnScrollChanged is adjusted and used here to 
      // instantly adjust header layout for floating header when expander is collapsed
      Expander expander = sender as Expander;

      if (expander == null)
      {
        return;
      }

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

        // Entries whose container DataContext is not a group are skipped; a match needs the
        // expander's DataContext to be the very object used as the group's Name.
        if (data_context != null && expander.DataContext == data_context.Name)
        {
          pair.Value.TryGetTarget(out adorner);
          HeaderPersister.RemoveAddorner(adorner_layer, adorner, key);
          list_view.ScrollIntoView(data_context);
          // Return straight away because RemoveAddorner changed the dictionary this loop
          // enumerates, and continuing would throw.
          return;
        }
      }
    }
  }
}
