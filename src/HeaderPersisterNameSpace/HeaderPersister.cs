/*
 * Attached behaviour that keeps the headers of a grouped ItemsControl visible while scrolling.
 * Setting IsEnabled hooks Loaded, which subscribes to the inner ScrollViewer's ScrollChanged; each
 * scroll event walks the top-level groups, places a HeaderAdorner copy of every group header that
 * has scrolled above the viewport at the top of the adorner layer, stacks expanded child group
 * headers below it and removes headers whose groups left the view. The static CurrentGroupItem
 * dictionary records which container has a header and is also edited by the expander handlers
 * through RemoveAddorner. A drop shadow is put on the layer while any header floats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Telvivel.HeaderPersisterNameSpace
{
  /// <summary>
  /// attached dependency property for enabling behaviour
  /// </summary>
  public static class HeaderPersister
  {
    /// <summary>
    /// collection of items that are currently use stored header
    /// </summary>
    public static readonly Dictionary<GroupItem, WeakReference<HeaderAdorner>> CurrentGroupItem;

    /// <summary>
    /// add this effect to adorner layer so the header appears as floating above item headers that are just to be shown
    /// </summary>
    private static readonly Effect AdornerLayerEffect;

    /// <summary>
    /// template for header stored in adorner layer
    /// </summary>
    public static readonly DependencyProperty HeaderTemplateProperty =
      DependencyProperty.RegisterAttached
      (
        "HeaderTemplate",
        typeof(DataTemplate),
        typeof(HeaderPersister),
        new FrameworkPropertyMetadata(null)
      );

    /// <summary>
    /// should this item perform this behaviour
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
      DependencyProperty.RegisterAttached
      (
        "IsEnabled",
        typeof(bool),
        typeof(HeaderPersister),
        new FrameworkPropertyMetadata(
          false, OnEnableHeaderFixingChanged)
      );

    /// <summary>
    /// static constructor
    /// </summary>
    static HeaderPersister()
    {
      // Keys are strong references to containers and values weak references to adorners, so an
      // entry, and its container, stays until RemoveAddorner or RemoveGroupItems drops it, while
      // the adorner itself is held by the layer that shows it.
      CurrentGroupItem = new Dictionary<GroupItem, WeakReference<HeaderAdorner>>();
      // One effect instance is shared by every adorner layer that shows a header; Direction 270
      // casts the shadow straight down below the floating headers.
      AdornerLayerEffect = new System.Windows.Media.Effects.DropShadowEffect
      {
        Color = Colors.Black,
        Direction = 270,
        ShadowDepth = 5,
        Opacity = 0.5
      };
    }

    /// <summary>
    /// getter for header template
    /// </summary>
    public static DataTemplate GetHeaderTemplate(DependencyObject d)
    {
      return (DataTemplate)d.GetValue(HeaderTemplateProperty);
    }

    /// <summary>
    /// setter for header template
    /// </summary>
    public static void SetHeaderTemplate(DependencyObject d, DataTemplate value)
    {
      d.SetValue(HeaderTemplateProperty, value);
    }

    /// <summary>
    /// getter for IsEnabled property
    /// </summary>
    public static bool GetIsEnabled(DependencyObject d)
    {
      return (bool)d.GetValue(IsEnabledProperty);
    }

    /// <summary>
    /// setter for IsEnabled property
    /// </summary>
    public static void SetIsEnabled(DependencyObject d, bool value)
    {
      d.SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// calls when IsEnabled value is changed
    /// </summary>
    private static void OnEnableHeaderFixingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Precondition: the target must be a Control for this cast and an ItemsControl for the
      // Loaded and Unloaded handlers, which cast the same sender again.
      Control c = (Control)d;
      // Enabling only subscribes to Loaded and Unloaded; the scroll subscription itself is made in
      // the Loaded handler, once the template holding the ScrollViewer has been built.
      if ((bool)e.NewValue)
      {
        c.Loaded += OnItemsControlLoaded;
        c.Unloaded += OnItemsControlUnloaded;
      }
      else
      {
        c.Loaded -= OnItemsControlLoaded;
        c.Unloaded -= OnItemsControlUnloaded;
        // A loaded control also stops following its scrolling.
        OnItemsControlUnloaded(c, null);
      }
    }

    /// <summary>
    /// event on parent items control is loaded
    /// </summary>
    private static void OnItemsControlLoaded(object sender, RoutedEventArgs args)
    {
      // FindChild searches depth first, so the first ScrollViewer in the template is used; with
      // none, the behaviour does nothing for this control.
      var scroll_viewer = ((ItemsControl)sender).FindChild<ScrollViewer>();
      if (scroll_viewer == null)
      {
        return;
      }

      // The handler is static and shared by all enabled controls; it finds its own items control
      // again from the sender on each event.
      scroll_viewer.ScrollChanged += OnScrollChanged;
    }

    private static void OnItemsControlUnloaded(object sender, RoutedEventArgs args)
    {
      // Headers of group containers under this control are dropped before unhooking, because no
      // later scroll event will arrive to clean them up.
      RemoveGroupItems(_container => _container.IsDescendantOf((ItemsControl)sender));

      var scroll_viewer = ((ItemsControl)sender).FindChild<ScrollViewer>();
      if (scroll_viewer == null)
      {
        return;
      }

      scroll_viewer.ScrollChanged -= OnScrollChanged;
    }

    /// <summary>
    /// Bundles the values that are fixed for one scroll pass, so the recursive UpdateAdorners and
    /// UpdateChildsAdoners calls share them without looking them up again.
    /// </summary>
    private struct CommonParametersContainer
    {
      public ScrollContentPresenter scroll_content_presenter;
      public ItemContainerGenerator generator;
      public DataTemplate header_template;
    }

    /// <summary>
    /// event on scroll changed
    /// </summary>
    private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      var scroll_viewer = (ScrollViewer)sender;
      // The presenter's coordinate space is the viewport: group bounds are transformed into it and
      // its adorner layer holds the headers; the generator maps each group to its GroupItem
      // container.
      var scroll_content_presenter = scroll_viewer.Template.FindName("PART_ScrollContentPresenter", scroll_viewer) as ScrollContentPresenter;
      var items_control = scroll_viewer.FindParent<ItemsControl>();
      var generator = items_control.ItemContainerGenerator;

      // Containers that a regrouping dropped have left every window.
      RemoveGroupItems(_container => PresentationSource.FromVisual(_container) == null);

      // Only entries that have a GroupItem container are processed; any other entry contributes 0.
      var items = generator.Items.ToList();
      var parameters = new CommonParametersContainer
      {
        scroll_content_presenter = scroll_content_presenter,
        generator = generator,
        header_template = GetHeaderTemplate(items_control)
      };

      // title_size sums the header heights placed for all top-level groups; it only decides the
      // shadow, so any non-zero total turns it on.
      double title_size = 0;
      foreach (var item in items)
      {
        // Each top-level group starts with no stacked parent headers and a view rectangle covering
        // the whole presenter from (0,0).
        double parent_header_size = 0;
        var view_rect = new Rect(new Point(0, 0), scroll_content_presenter.RenderSize);
        title_size += UpdateAdorners(item, scroll_content_presenter, view_rect, ref parent_header_size, parameters);
      }

      var adorner_layer = parameters.scroll_content_presenter?.AdornerLayer;
      if (adorner_layer != null)
      {
        if (title_size != 0)
        {
          adorner_layer.Effect = AdornerLayerEffect;
        }
        else
        {
          adorner_layer.Effect = null;
        }
      }
    }

    /// <summary>
    /// Depth-first search returning the first visual whose runtime type equals _type exactly, so a
    /// subclass does not match, or null. It calls ApplyTemplate on each FrameworkElement it visits
    /// so template children exist before they are counted, which can build templates as a side
    /// effect.
    /// </summary>
    public static Visual GetDescendantByType(Visual _element, Type _type)
    {
      if (_element == null)
      {
        return null;
      }

      if (_element.GetType() == _type)
      {
        return _element;
      }

      Visual foundElement = null;
      if (_element is FrameworkElement)
      {
        (_element as FrameworkElement).ApplyTemplate();
      }

      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_element); i++)
      {
        foundElement = GetDescendantByType(VisualTreeHelper.GetChild(_element, i) as Visual, _type);
        if (foundElement != null)
          break;
      }

      return foundElement;
    }

    /// <summary>
    /// updates object adorners
    /// returns height of adorner
    /// </summary>
    private static double UpdateAdorners(
      object item,
      Visual _parent_container,
      Rect viewRect,
      ref double _parent_header_size,
      CommonParametersContainer _parameters)
    {
      // The result is the height of floating headers this group and its descendants add, and it is
      // 0 when the group has no container, is collapsed, has no adorner layer or does not float.
      double adorner_height = 0;
      var item_container = _parameters.generator?.ContainerFromItem(item) as GroupItem;
      if (item_container == null)
      {
        return adorner_height;
      }

      // Bounds are expressed in presenter coordinates, so a group scrolled 40 pixels past the top
      // has bounds with Top = -40.
      var transformer = item_container.TransformToAncestor(_parameters.scroll_content_presenter);
      var item_container_size = item_container.RenderSize;
      var item_container_bounds = transformer.TransformBounds(new Rect(new Point(0, 0), item_container_size));

      // A header floats only while the group is still partly visible and its top lies above
      // viewRect.Y; for child groups viewRect.Y is moved below the parent headers, so a child
      // floats once it slides under them.
      var intersection = Rect.Intersect(viewRect, item_container_bounds);
      var show_floating_header = intersection != Rect.Empty;
      show_floating_header = show_floating_header && item_container_bounds.Top < viewRect.Y;

      CollectionViewGroup group_item = item as CollectionViewGroup;
      var children_expander = GetDescendantByType(item_container, typeof(Expander)) as Expander;
      // A collapsed group returns 0 here without removing an existing header; that removal is done
      // by the Expander_Collapsed handlers in the template code-behind.
      if (children_expander?.IsExpanded == false)
      {
        return adorner_height;
      }

      var adorner_layer = _parameters.scroll_content_presenter?.AdornerLayer;

      if (adorner_layer == null)
      {
        return 0;
      }
      if (show_floating_header)
      {
        double this_header_size = 0;
        var adorner = GetAdorner(item_container);
        // Offset of the header from the group's top: how far the group has scrolled above the
        // viewport plus the stacked parent headers, e.g. Top -40 with a 20 pixel parent header
        // gives 60.
        var header_relative_position = -item_container_bounds.Top
          + _parent_header_size;

        //this item header is already shown
        if (adorner != null)
        {
          this_header_size = adorner.ControlHeight;
          // Clamp so the header never runs past the bottom of its group: with ActualHeight 100,
          // header height 25 and offset 90, the offset becomes 75 and the header is pushed up as
          // the group leaves.
          if(header_relative_position + this_header_size > item_container.ActualHeight)
          {
            header_relative_position = item_container.ActualHeight - this_header_size;
          }

          // When the transform is a plain vertical offset, p.Y comes out as minus the parent
          // header size, so the child view area starts at the total stacked height, e.g. parent 20
          // plus this 25 gives Y = 45.
          var p = new Point(0, -header_relative_position);
          p = transformer.Inverse.Transform(p);

          adorner.UpdateLocation(header_relative_position);

          // Being passed by ref, the increase is seen by the caller and by later siblings handled
          // in the same UpdateChildsAdoners loop.
          _parent_header_size += this_header_size;
          var new_view_area = viewRect;
          new_view_area.Y = this_header_size - p.Y;
          return UpdateChildsAdoners(adorner, group_item, item_container, new_view_area, ref _parent_header_size, _parameters)
            + this_header_size;
        }

        //no adorner for this header, generate it
        adorner = new HeaderAdorner(item_container)
        {
          DataContext = item,
          HeaderTemplate = _parameters.header_template,
          Top = header_relative_position
        };

        // AddAddorner uses Dictionary.Add, which throws if the container already has an entry, so
        // this is reached only after GetAdorner found no live header.
        AddAddorner(adorner_layer, adorner, item_container);
      

        this_header_size = adorner.ControlHeight;

        // Only groups with items recurse; a leaf group adds only its own header height.
        if (group_item?.ItemCount > 0)
        {
          _parent_header_size += this_header_size;
          var p = new Point(0, -header_relative_position);
          p = transformer.Inverse.Transform(p);
          var new_view_area = viewRect;
          new_view_area.Y = this_header_size - p.Y;
          adorner_height = UpdateChildsAdoners(adorner, group_item, item_container, new_view_area, ref _parent_header_size, _parameters);
        }

        //move adorner
        if (header_relative_position + this_header_size + adorner_height > item_container.ActualHeight)
        {
          header_relative_position = item_container.ActualHeight - adorner_height - this_header_size;
        }

        adorner.UpdateLocation(header_relative_position);

        adorner_height += this_header_size;

      }

      else //remove if it becomes invisible in scroll viewer
      {
        // When the group no longer floats, its header is removed, and only its direct child groups
        // are checked for headers to remove as well.
        var adorner = GetAdorner(item_container);
        if (adorner != null)
        {
          RemoveAddorner(adorner_layer, adorner, item_container);

          if (group_item?.ItemCount > 0)
          {
            foreach (var child_item in group_item.Items)
            {
              GroupItem child_container = _parameters.generator.ContainerFromItem(child_item) as GroupItem;
              HeaderAdorner child_adorner
                = child_container == null ? null : GetAdorner(child_container);
              if (child_adorner != null)
              {
                RemoveAddorner(adorner_layer, child_adorner, child_container);
              }
            }
          }
        }
      }
      return adorner_height;
    }

    /// <summary>
    /// Runs UpdateAdorners for each child group when at least one child is expanded and returns the
    /// tallest child result, not the sum. The parent header is taken out of the layer and added
    /// back afterwards, which places it after the child headers so it is drawn over those sliding
    /// under it.
    /// </summary>
    private static double UpdateChildsAdoners(
      HeaderAdorner _parent_adorner,
      CollectionViewGroup _parent_group,
      Visual _parent_container,
      Rect _view_rect,
      ref double _parent_header_size,
      CommonParametersContainer _parameters)
    {

      double max_height = 0;
      double height = 0;
      // No recursion happens when no child is expanded or a child has no GroupItem container, and
      // the result is then 0.
      if (IsChildrenExpanded(_parent_group, _parameters))
      {
        var adorner_layer = _parameters.scroll_content_presenter?.AdornerLayer;
        if (adorner_layer == null)
        {
          return 0;
        }
        adorner_layer.Remove(_parent_adorner);

        foreach (var item in _parent_group.Items)
        {
          height = UpdateAdorners(item, _parent_container, _view_rect,
            ref _parent_header_size, _parameters);

          max_height = height > max_height ? height : max_height;
        }

        adorner_layer.Add(_parent_adorner);
      }

      return max_height;
    }

    /// <summary>
    /// Scans child groups in order: true at the first expanded expander, false at the first child
    /// without a GroupItem container, and false when there are no children or all are collapsed.
    /// </summary>
    private static bool IsChildrenExpanded(
      CollectionViewGroup _parent_item,
      CommonParametersContainer _parameters)
    {
      foreach (var item in _parent_item.Items)
      {
        var item_container = _parameters.generator?.ContainerFromItem(item) as GroupItem;
        if (item_container == null)
        {
          return false;
        }
        if ((GetDescendantByType(item_container, typeof(Expander)) as Expander)?.IsExpanded == true)
        {
          return true;
        }

      }

      return false;

    }

    /// <summary>
    /// Returns null for a null container, a container with no entry, or an entry whose adorner has
    /// already been collected.
    /// </summary>
    private static HeaderAdorner GetAdorner(GroupItem container)
    {
      HeaderAdorner adorner;
      if (container != null
        && CurrentGroupItem.ContainsKey(container)
        && CurrentGroupItem[container].TryGetTarget(out adorner))
      {
        return adorner;
      }

      return null;
    }

    /// <summary>
    /// Drops the headers of the matching group containers, so that the static dictionary does not
    /// keep containers that are gone alive.
    /// </summary>
    private static void RemoveGroupItems(Func<GroupItem, bool> _is_gone)
    {
      // The matches are copied with ToList first, since removing from the dictionary while
      // enumerating it would throw; the adorner's visual parent is taken as its layer, so a header
      // already detached is only dropped from the dictionary.
      foreach (var pair in CurrentGroupItem.Where(_pair => _is_gone(_pair.Key)).ToList())
      {
        if (pair.Value.TryGetTarget(out HeaderAdorner adorner))
        {
          (VisualTreeHelper.GetParent(adorner) as AdornerLayer)?.Remove(adorner);
        }
        CurrentGroupItem.Remove(pair.Key);
      }
    }

    /// <summary>
    /// synchronize expander states for adorner and origin
    /// adorner have higher priority so if adorner is expanded
    /// the origin is also expaned in any case
    /// </summary>
    private static void SynchronizeExpandersStates(Visual _from, Visual _to)
    {
      // A missing source expander counts as collapsed, so the target is then collapsed; a missing
      // target leaves nothing to set.
      var from_expander = GetDescendantByType(_from, typeof(Expander)) as Expander;
      var is_expanded = from_expander?.IsExpanded ?? false;

      var to_expander = GetDescendantByType(_to, typeof(Expander)) as Expander;
      if (to_expander != null)
      {
        to_expander.IsExpanded = is_expanded;
      }
    }

    /// <summary>
    /// Common methods to add element in adorner layer
    /// </summary>
    private static void AddAddorner(AdornerLayer _adorner_layer,
      HeaderAdorner _new_adorner, GroupItem _container)
    {
      // On add the state flows from the group container to the new header; RemoveAddorner copies
      // it back the other way, so a toggle made on the floating header reaches the real group when
      // the header goes away.
      _adorner_layer.Add(_new_adorner);
      CurrentGroupItem.Add(
        _container,
        new WeakReference<HeaderAdorner>(_new_adorner)
        );

      //we need to do this once because it could have been expanded / collapsed in meantime
      SynchronizeExpandersStates(_container, _new_adorner);
    }

    /// <summary>
    /// Common methods to remove element from adorner layer
    /// </summary>
    public static void RemoveAddorner(AdornerLayer _adorner_layer,
      HeaderAdorner _adorner, GroupItem _container)
    {
      // Dictionary.Remove does nothing for a container without an entry, so removing an already
      // dropped header only affects the layer and the expanders.
      _adorner_layer.Remove(_adorner);
      CurrentGroupItem.Remove(_container);
      //we need to do this once because it could have been expanded / collapsed in meantime
      SynchronizeExpandersStates(_adorner, _container);
    }
  }
}
