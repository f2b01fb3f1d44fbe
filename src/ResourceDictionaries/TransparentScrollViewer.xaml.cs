/*
 * Handlers for a scroll viewer template that move keyboard focus to the ScrollViewer when its
 * scroll bar is pressed or the wheel turns over it. GetVisualParent climbs the visual tree from
 * the scroll bar to find the enclosing ScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telvivel.ResourceDictionaries
{
	partial class TransparentScrollViewer
	{

        public T GetVisualParent<T>( object _child_object ) where T : Visual
        {
            // Since we can only handle visual elements
            if( _child_object == null )
                return default( T );

            // Search immediate parent
            DependencyObject parent = _child_object as DependencyObject;

            // The search starts with the object itself, so an object already of type T is returned
            // unchanged. The result is null when the object is not a DependencyObject or no
            // ancestor matches.
            while( ( parent != null ) && !( parent is T ) )
            {
                parent = VisualTreeHelper.GetParent( parent );
            }

            return parent as T;
        } /* End of func GetVisualParent<T> */

        void ScrollBar_PreviewMouseDown( object _sender, MouseButtonEventArgs _e )
        {
            ScrollViewer viewport = GetVisualParent<ScrollViewer>( _sender as ScrollBar );
            if( viewport != null )
                viewport.Focus();
        } /* End of event ScrollBar_PreviewMouseDown */

        void ScrollViewer_PreviewMouseWheel( object _sender, MouseWheelEventArgs _e )
        {
            ScrollViewer viewport = _sender as ScrollViewer;
            if( viewport != null )
                viewport.Focus();
        }

    }
}
