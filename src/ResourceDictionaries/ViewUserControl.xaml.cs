/*
 * An image viewer control that turns mouse, wheel and touch input into commands executed against
 * its ImageView_VM DataContext, then passes mouse events on to ToolsManager when one is set. Ctrl
 * with a left drag pans through a PanCommand, which is created on the first press and kept until
 * Reset. The hand cursor and mouse capture hold until the button is released. Ctrl with a
 * double-click resets zoom, pan and window center/width. Size changes and Reset push the current
 * size into the view model's viewport.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telvivel.Commands;
using DM;
using VM.Commands;
using VM.ViewerViewModel;


namespace Telvivel.ResourceDictionaries
{
	public partial class ViewUserControl : UserControl
	{
		public ViewUserControl()
		{
			InitializeComponent();
		}

        public IIsolineDM LiveIsoline
        {
            get;
            set;
        }

        /// <summary>
        /// Clearing PanCommand makes the next Ctrl-press build a new one bound to the current
        /// DataContext. If the DataContext is not an ImageView_VM, the ROI list is not reset.
        /// </summary>
        public void Reset()
        {
            PanCommand = null;
            var view_model = DataContext as ImageView_VM;
            if ( view_model == null )
                return;

            // This uses the inner grid's size, while OnControlSizeChanged uses the whole control's
            // size.
            view_model.SetViewPort( Viewer_grid.ActualWidth, Viewer_grid.ActualHeight );
            ROIsList.Reset();
        }

        public VM_Tools.IToolsManager ToolsManager
        {
            get;
            set;
        }
    #region proprities
        private PanCommand PanCommand
        {
            get;
            set;
        }

        private bool IsLeftMouseButtonDown
        {
            get;
            set;
        }
        #endregion properties

        #region event handlers
        private void OnControlSizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Size changes reported by any element other than this control itself are ignored.
            if( sender != this )
                return;

            var view_model = DataContext as ImageView_VM;
            if( view_model == null )
                return;

            view_model.SetViewPort( this.ActualWidth, this.ActualHeight );
        }

        private void OnMouseWheel( object sender, MouseWheelEventArgs e )
        {
            ICommand command = null;

            // Zoom only when Ctrl is pressed.
            if( Keyboard.Modifiers == ModifierKeys.Control )
            {
                ZoomCommand zoom_command = null;

                // A zero delta with Ctrl returns early, so neither a command nor ToolsManager sees
                // that event.
                if( e.Delta > 0 )
                    zoom_command = new ZoomInCommand();
                else if( e.Delta < 0 )
                    zoom_command = new ZoomOutCommand();
                else
                    return;

                // The zoom center is the pointer position relative to the element that raised the
                // event.
                zoom_command.ZoomCenter = e.MouseDevice.GetPosition( sender as IInputElement );

                command = zoom_command;
            }
            else if( Keyboard.Modifiers == ModifierKeys.None )
            {
                // A zero delta with no modifiers counts as scroll up. With other combinations such
                // as Shift or Ctrl+Shift, no command runs, but ToolsManager still receives the
                // event.
                if( e.Delta < 0 )
                    command = new ScrollSliceDownCommand();
                else
                    command = new ScrollSliceUpCommand();
            }
            command?.Execute( DataContext );
            ToolsManager?.MouseWheel( sender, e );

        }

        private void ImageCanvas_MouseLeave( object sender, MouseEventArgs e )
        {
            // Leaving the canvas clears the flag, so panning resumes only after a new left press.
            IsLeftMouseButtonDown = false;
            ToolsManager?.MouseLeave( sender, e );
        }

        private void ImageCanvas_MouseEnter( object sender, MouseEventArgs e )
        {
            ToolsManager?.MouseEnter( sender, e );
        }

        private void Canvas_MouseMove( object sender, MouseEventArgs e )
        {
            Point drag_point = e.MouseDevice.GetPosition( sender as IInputElement );

            // Panning runs only while the left button is held, Ctrl is pressed and a PanCommand
            // exists. Releasing Ctrl mid-drag pauses panning but keeps the capture and hand cursor
            // until mouse up.
            if( IsLeftMouseButtonDown && Keyboard.Modifiers == ModifierKeys.Control && PanCommand != null )
                PanCommand.MouseButtonMove( drag_point );

            ToolsManager?.MouseMove( sender, e );
        }

        private void Canvas_MouseUp( object sender, MouseButtonEventArgs e )
        {
            IInputElement element = sender as IInputElement;

            if( element == null )
                return;

            // This releases the capture and hand cursor taken by the Ctrl-press pan path.
            if( element.IsMouseCaptured )
            {
                // Reset cursor back to an arrow
                Mouse.OverrideCursor = null;
                element.ReleaseMouseCapture();
            }

            if( e.MouseDevice.LeftButton == MouseButtonState.Released )
                IsLeftMouseButtonDown = false;

            ToolsManager?.MouseUp( sender, e );
        }
        private void Canvas_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if( e.MouseDevice.LeftButton == MouseButtonState.Pressed )
                IsLeftMouseButtonDown = true;

            if( Keyboard.Modifiers == ModifierKeys.Control )
            {
                // A ClickCount of 2 is the second press of a double-click. The first press has
                // already started a pan and captured the mouse, which the following mouse up
                // releases.
                if( e.ClickCount == 2 )
                {
                    new ResetZoomPanCommand().Execute( DataContext );
                    new ResetWindowCenterWidthCommand().Execute( DataContext );
                }
                else
                {
                    // The command is created lazily against the current DataContext and reused
                    // across drags until Reset clears it.
                    if( PanCommand == null )
                        PanCommand = new PanCommand( DataContext );

                    IInputElement element = sender as IInputElement;
                    // A sender that is not an IInputElement returns here, so ToolsManager does not
                    // see this press.
                    if( element == null )
                        return;

                    Point click_point = e.MouseDevice.GetPosition( element );

                    PanCommand.MouseButtonDown( click_point );

                    Mouse.OverrideCursor = Cursors.Hand;
                    element.CaptureMouse();
                }
            }
            ToolsManager?.MouseLeftButtonDown( sender, e );
        }

        /// <summary>
        /// Only the X component of the scale delta is used as a uniform zoom factor. The negated
        /// translation and the manipulation origin go with it to ApplyZoomPan.
        /// </summary>
        private void ImageCanvas_ManipulationDelta( object sender, ManipulationDeltaEventArgs e )
        {
            // We need at least 2 fingers for this. If there is not enough fingers cancel the manipulation.
            if( e.Manipulators.Count() < 2 )
            {
                e.Cancel();
                return;
            }

            // Zoom & Pan
            (DataContext as ImageView_VM)?.ApplyZoomPan( e.DeltaManipulation.Scale.X, e.ManipulationOrigin, -e.DeltaManipulation.Translation );
        }

        #endregion event handlers
    }
}
