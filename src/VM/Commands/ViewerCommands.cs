/*
 * These viewer commands act on an ImageView_VM, either passed as the command parameter or held
 * from construction, by calling its zoom, pan, reset or release methods. Every ViewerCommand can
 * always execute. None raises CanExecuteChanged, because the event's accessors drop handlers.
 * PanCommand is not an ICommand: mouse handlers call MouseButtonDown once and then MouseButtonMove
 * for each move.
 */
namespace VM.Commands
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using VM.ViewerViewModel;

    /// <summary>
    /// A command of the viewer, run on its ImageView_VM.
    /// </summary>
    public abstract class ViewerCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object _parameter)
        {
            return true;
        }

        public abstract void Execute(object _parameter);
    }

    /// <summary>
    /// Zooms by its factor about ZoomCenter.
    /// </summary>
    public abstract class ZoomCommand : ViewerCommand
    {
        public Point ZoomCenter { get; set; }

        protected abstract double Factor { get; }

        /// <summary>
        /// ZoomCenter must be set before Execute, since the parameter supplies only the viewer; a
        /// parameter that is not an ImageView_VM does nothing.
        /// </summary>
        public override void Execute(object _parameter)
        {
            (_parameter as ImageView_VM)?.ZoomAt(Factor, ZoomCenter.X, ZoomCenter.Y);
        }
    }

    public class ZoomInCommand : ZoomCommand
    {
        /// <summary>
        /// The factors 1.25 and 0.8 multiply to 1, so one zoom in and one zoom out cancel in
        /// factor.
        /// </summary>
        protected override double Factor => 1.25;
    }

    public class ZoomOutCommand : ZoomCommand
    {
        protected override double Factor => 0.8;
    }

    /// <summary>
    /// Moves the view with the mouse from the point where the button went down.
    /// </summary>
    public class PanCommand
    {
        private readonly ImageView_VM mViewModel;
        private Point mLastPoint;

        public PanCommand(object _data_context)
        {
            mViewModel = _data_context as ImageView_VM;
        }

        public void MouseButtonDown(Point _point)
        {
            mLastPoint = _point;
        }

        public void MouseButtonMove(Point _point)
        {
            // Each move pans by the step since the last point and then stores the new point, so
            // the pans add up to the whole drag. For example, a press at (10, 10) followed by
            // moves to (15, 12) and (20, 20) pans by (5, 2) and then (5, 8).
            mViewModel?.Pan(_point.X - mLastPoint.X, _point.Y - mLastPoint.Y);
            mLastPoint = _point;
        }
    }

    public class ResetZoomPanCommand : ViewerCommand
    {
        public override void Execute(object _parameter)
        {
            (_parameter as ImageView_VM)?.ResetZoomPan();
        }
    }

    public class ResetWindowCenterWidthCommand : ViewerCommand
    {
        public override void Execute(object _parameter)
        {
            (_parameter as IWindowCenterWidth_VM)?.ResetWindowCenterWidth();
        }
    }

    public class ToggleROIsListCommand : ViewerCommand
    {
        public override void Execute(object _parameter)
        {
            (_parameter as ImageView_VM)?.ROIServices.ToggleROIList();
        }
    }

    /// <summary>
    /// Lets go of a viewer that the working area no longer shows: its tools and its isolines.
    /// </summary>
    public class ReleaseWAViewModelCommand : ViewerCommand
    {
        private readonly ImageView_VM mViewModel;

        public ReleaseWAViewModelCommand(ImageView_VM _view_model)
        {
            mViewModel = _view_model;
        }

        /// <summary>
        /// The App's tools are reset for this viewer first, and then the viewer releases itself;
        /// when Application.Current is not a Telvivel.App, only Release runs.
        /// </summary>
        public override void Execute(object _parameter)
        {
            (Application.Current as Telvivel.App)?.ResetTools(mViewModel);
            mViewModel.Release();
        }
    }
}
