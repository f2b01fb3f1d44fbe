/*
 * Extension methods that walk the WPF visual tree: one climbs visual parents to the nearest
 * ancestor of a type, the other searches descendants depth first for the first one of a type.
 * HeaderPersister and the expander handlers use them to reach the ScrollViewer, ListBox and
 * ItemsControl around a list.
 */
using System.Windows;
using System.Windows.Media;

namespace Telvivel.HeaderPersisterNameSpace
{
  public static class VisualTreeHelpers
  {
    /// <summary>
    /// The search starts at the parent, so the element itself never matches; it returns null when
    /// no ancestor is of type T, including for an element outside any visual tree.
    /// </summary>
    public static T FindParent<T>(this FrameworkElement child) where T : DependencyObject
    {
      T parent = default(T);
      // get parent item
      DependencyObject parentObject = VisualTreeHelper.GetParent(child);

      // we've reached the end of the tree
      while (parentObject != null)
      {
        // check if the parent matches the type we're looking for
        if (parentObject is T)
        {
          parent = (T)parentObject;
          break;
        }

        // proceed with next level
        parentObject = VisualTreeHelper.GetParent(parentObject);
      }

      return parent;
    }

    /// <summary>
    /// Child order decides: a match deep in an earlier child wins over a later sibling that matches
    /// directly. Unlike GetDescendantByType, is T also accepts subclasses, and templates are not
    /// applied, so only children already built are seen.
    /// </summary>
    public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
    {
      T child = default(T);
      int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
      if (numVisuals == 0)
      {
        return default(T);
      }

      for (int i = 0; i < numVisuals; i++)
      {
        DependencyObject visual = VisualTreeHelper.GetChild(parent, i);

        if (visual is T)
        {
          child = (T)visual;
          break;

        }
        else
        {
          visual = FindChild<T>(visual);

          if (visual != null)
          {
            child = (T)visual;
            break;
          }
        }

      }

      return child;
    }
  }
}
