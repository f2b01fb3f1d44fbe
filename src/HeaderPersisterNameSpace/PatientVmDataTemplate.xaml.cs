/*
 * Code-behind whose Collapsed handler serves a two-level grouped list: it finds the header entry
 * whose group Name is the expander's DataContext, removes the floating headers of that group's
 * child groups and then its own through HeaderPersister.RemoveAddorner, and scrolls the group into
 * view. GetAdornerForObject does the lookup in HeaderPersister.CurrentGroupItem.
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
  /// Interaction logic for PatientVmDataTemplate.xaml
  /// </summary>
  public partial class PatientHeaderExpander : ResourceDictionary
  {
    public void Expander_Collapsed(object sender, RoutedEventArgs e)
    {
      // code from HeaderPersister.OnScrollChanged is adjusted and used here to 
      // instantly adjust header layout for floating header when expander is collapsed
      var expander = sender as Expander;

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

      GroupItem container =null;
      HeaderAdorner adorner = null;

      if (GetAdornerForObject (expander.DataContext, out container, out adorner))
      {
        // An entry whose adorner was already collected still returns true but with a null adorner,
        // and then nothing is removed.
        if(container == null || adorner == null)
        {
          return;
        }

        var top_level_group = container.DataContext as CollectionViewGroup;

        // The foreach casts every item to CollectionViewGroup, so all items of the top-level group
        // must themselves be groups.
        foreach (CollectionViewGroup lower_level_group in top_level_group.Items)
        {
          GroupItem lower_level_container = null;
          HeaderAdorner lower_level_adorner = null;

          // Removing entries here does not disturb this loop, which enumerates the group's Items;
          // each lookup finishes its own scan of the dictionary before returning.
          if(GetAdornerForObject(lower_level_group.Name, out lower_level_container, out lower_level_adorner))
          {
            HeaderPersister.RemoveAddorner(adorner_layer, lower_level_adorner, lower_level_container);
          }
        }

        // The parent header is removed after its children, so all headers of the collapsed group
        // are gone before scrolling.
        HeaderPersister.RemoveAddorner(adorner_layer, adorner, container);
        list_view.ScrollIntoView(top_level_group);
      }
      
    }

    /// <summary>
    /// Linear scan for the first container whose group Name is the same object as _data_context,
    /// compared by reference; it returns true whenever a container matches, even if its adorner is
    /// gone and _adorner stays null.
    /// </summary>
    private bool GetAdornerForObject(
      object _data_context, 
      out GroupItem _container, 
      out HeaderAdorner _adorner)
    {
      _container = null;
      _adorner = null;

      if (_data_context == null)
      {
        return false;
      }
      foreach (var pair in HeaderPersister.CurrentGroupItem)
      {
        var key = pair.Key;
        CollectionViewGroup data_context = key.DataContext as CollectionViewGroup;
        if (_data_context == data_context?.Name)
        {
          _container = key;
          pair.Value.TryGetTarget(out _adorner);
          return true;
        }
      }

      return false;
    }
  }
}
