/*
 * These are the viewer's mouse tools and the manager that sends events to them. ToolsManager
 * passes each mouse event first to the selected tool, if any, and then to the permanent tools in
 * ascending priority. Tools that implement ITooltipInfo keep a TooltipText updated from the mouse,
 * and ToolTipTool makes the shared ToolTip read those texts again. Tools_VM wraps tools as view
 * models for their buttons.
 */
namespace VM_Tools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using VM.ViewerViewModel;

    /// <summary>
    /// A mouse tool of the viewer.
    /// </summary>
    public interface ITool
    {
        string Name { get; }

        void MouseEnter(object _sender, MouseEventArgs _e);

        void MouseLeave(object _sender, MouseEventArgs _e);

        void MouseMove(object _sender, MouseEventArgs _e);

        void MouseLeftButtonDown(object _sender, MouseButtonEventArgs _e);

        void MouseUp(object _sender, MouseButtonEventArgs _e);

        void MouseWheel(object _sender, MouseWheelEventArgs _e);
    }

    /// <summary>
    /// A tool that has something to show in the tooltip.
    /// </summary>
    public interface ITooltipInfo : ITooltipText
    {
    }

    /// <summary>
    /// A tool that does nothing but what it overrides.
    /// </summary>
    public abstract class ToolBase : ITool
    {
        public abstract string Name { get; }

        /// <summary>
        /// Empty virtual handlers let a tool override only the events it needs, since ToolsManager
        /// calls every handler on every tool.
        /// </summary>
        public virtual void MouseEnter(object _sender, MouseEventArgs _e)
        {
        }

        public virtual void MouseLeave(object _sender, MouseEventArgs _e)
        {
        }

        public virtual void MouseMove(object _sender, MouseEventArgs _e)
        {
        }

        public virtual void MouseLeftButtonDown(object _sender, MouseButtonEventArgs _e)
        {
        }

        public virtual void MouseUp(object _sender, MouseButtonEventArgs _e)
        {
        }

        public virtual void MouseWheel(object _sender, MouseWheelEventArgs _e)
        {
        }

        /// <summary>
        /// Points are taken relative to the sender, so tools read positions in the coordinates of
        /// the element that raised the event.
        /// </summary>
        protected static Point Position(object _sender, MouseEventArgs _e)
        {
            return _e.GetPosition(_sender as IInputElement);
        }
    }

    /// <summary>
    /// Shows the dose under the cursor, and has the live isoline follow it.
    /// </summary>
    public class LiveDoseTool : ToolBase, ITooltipInfo
    {
        private readonly DM.IIsolineDM mLiveIsoline;
        private readonly DoseServices mDoseServices;
        private readonly IUnitsConverter_VM mUnitsConverter;
        private readonly string mFormat;

        public LiveDoseTool(DM.IIsolineDM _live_isoline, CoordinateSystemServices _coordinate_system, DoseServices _dose_services, IUnitsConverter_VM _units_converter, string _format)
        {
            mLiveIsoline = _live_isoline;
            mDoseServices = _dose_services;
            mUnitsConverter = _units_converter;
            // A null format becomes "{0}", so the tooltip then shows the formatted dose alone.
            mFormat = _format ?? "{0}";
        }

        public override string Name
        {
            get { return "Dose"; }
        }

        public string TooltipText { get; private set; }

        public override void MouseMove(object _sender, MouseEventArgs _e)
        {
            Point point = Position(_sender, _e);
            // The result is null when there is no dose, no dose services, or the point is off the
            // grid; in that case the live isoline gets a null value and the tooltip text is
            // cleared.
            double? dose = mDoseServices?.GetDoseAt(point.X, point.Y);
            if (mLiveIsoline != null) mLiveIsoline.Value = dose;
            // For example, the format "Dose: {0}", a dose of 2.5 and no units converter give
            // "Dose: 2.5", formatted by the current culture's ToString.
            TooltipText = dose.HasValue ? string.Format(mFormat, mUnitsConverter?.Format(dose.Value) ?? dose.Value.ToString()) : null;
        }

        public override void MouseLeave(object _sender, MouseEventArgs _e)
        {
            // Clearing the text on leave drops this tool from the tooltip, because ToolTip.Texts
            // skips empty texts.
            TooltipText = null;
        }
    }

    /// <summary>
    /// Highlights the ROI contour under the cursor and names it in the tooltip.
    /// </summary>
    public class HighlightTool : ToolBase, ITooltipInfo
    {
        private readonly ElementManager mElementManager;
        private IPolyLines_VM mHovered;
        private bool mWasHighlighted;

        public HighlightTool(ElementManager _element_manager, CoordinateSystemServices _coordinate_system)
        {
            mElementManager = _element_manager;
        }

        public override string Name
        {
            get { return "Highlight"; }
        }

        public string TooltipText
        {
            // The tooltip names the hovered ROI; with none hovered the text is null and ToolTip
            // skips it.
            get { return mHovered?.Name; }
        }

        public override void MouseMove(object _sender, MouseEventArgs _e)
        {
            Point point = Position(_sender, _e);
            Hover(mElementManager?.GetPolyLineAt(point.X, point.Y));
        }

        public override void MouseLeave(object _sender, MouseEventArgs _e)
        {
            Hover(null);
        }

        private void Hover(IPolyLines_VM _poly_lines)
        {
            // Moving within the same ROI changes nothing, so the saved state is not overwritten
            // with the true that this method itself set.
            if (_poly_lines == mHovered) return;

            // A ROI leaves the highlight it had before the cursor came.
            if (mHovered != null) mHovered.Highlighted = mWasHighlighted;
            mHovered = _poly_lines;
            if (mHovered == null) return;
            // The state is saved before being forced to true. A ROI that was already highlighted
            // stays highlighted after the cursor leaves, and one that was not goes back to false.
            mWasHighlighted = mHovered.Highlighted;
            mHovered.Highlighted = true;
        }
    }

    /// <summary>
    /// Dragging changes the window: left and right its width, up and down its center.
    /// </summary>
    public class WLTool : ToolBase
    {
        private readonly IWindowCenterWidth_VM mWindow;
        /// <summary>
        /// This is null when no drag is in progress; a left button press sets it along with the
        /// window values at that moment.
        /// </summary>
        private Point? mStart;
        private double mCenter;
        private double mWidth;

        public WLTool(IWindowCenterWidth_VM _window)
        {
            mWindow = _window;
        }

        public override string Name
        {
            get { return "Window/level"; }
        }

        public override void MouseLeftButtonDown(object _sender, MouseButtonEventArgs _e)
        {
            mStart = Position(_sender, _e);
            mCenter = mWindow.WindowCenter;
            mWidth = mWindow.WindowWidth;
        }

        public override void MouseMove(object _sender, MouseEventArgs _e)
        {
            // While the left button is up, moves change nothing even if mStart is still set, for
            // example when the button was released where no MouseUp reached this tool.
            if (mStart == null || _e.LeftButton != MouseButtonState.Pressed) return;

            // Changes are measured from the start point and start values rather than added step by
            // step. For example, a start width of 400 and center of 40, dragged 30 right and 10
            // down, gives width 430 and center 50.
            Vector move = Position(_sender, _e) - mStart.Value;
            mWindow.WindowWidth = mWidth + move.X;
            mWindow.WindowCenter = mCenter + move.Y;
        }

        public override void MouseUp(object _sender, MouseButtonEventArgs _e)
        {
            mStart = null;
        }

        public override void MouseLeave(object _sender, MouseEventArgs _e)
        {
            // Leaving ends the drag, so coming back with the button still held does nothing until
            // the next press.
            mStart = null;
        }
    }

    /// <summary>
    /// Refreshes the tooltip once the other tools have handled the mouse.
    /// </summary>
    public class ToolTipTool : ToolBase
    {
        private readonly ToolTip mToolTip;

        public ToolTipTool(ToolTip _tool_tip, IToolTipProvider _provider)
        {
            mToolTip = _tool_tip;
        }

        public override string Name
        {
            get { return "Tooltip"; }
        }

        public override void MouseMove(object _sender, MouseEventArgs _e)
        {
            Refresh();
        }

        public override void MouseLeave(object _sender, MouseEventArgs _e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // BeginInvoke at Input priority queues the refresh on the calling thread's dispatcher
            // instead of running it now, so it runs after the current event has passed through
            // every tool and reads their new texts.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => mToolTip?.Refresh()), DispatcherPriority.Input);
        }
    }

    public interface IToolTipProvider
    {
        IList<ITooltipInfo> TooltipInfoList { get; }

        void AddTooltipInfo(ITooltipInfo _info);
    }

    public class ToolTipInformationContainer : IToolTipProvider
    {
        public IList<ITooltipInfo> TooltipInfoList { get; } = new ObservableCollection<ITooltipInfo>();

        public void AddTooltipInfo(ITooltipInfo _info)
        {
            // A null tool is skipped rather than listed.
            if (_info != null) TooltipInfoList.Add(_info);
        }
    }

    /// <summary>
    /// Sends the mouse of a viewer to its permanent tools and to the selected tool.
    /// </summary>
    public interface IToolsManager
    {
        void SetPermanentTools(List<Tuple<int, ITool>> _tools);

        /// <summary>
        /// Selects the tool, or unselects it when it is the selected one.
        /// </summary>
        void SetTool(ITool _tool, int _priority);

        void ClearAllTools();

        void MouseEnter(object _sender, MouseEventArgs _e);

        void MouseLeave(object _sender, MouseEventArgs _e);

        void MouseMove(object _sender, MouseEventArgs _e);

        void MouseLeftButtonDown(object _sender, MouseButtonEventArgs _e);

        void MouseUp(object _sender, MouseButtonEventArgs _e);

        void MouseWheel(object _sender, MouseWheelEventArgs _e);
    }

    public class ToolsManager : IToolsManager
    {
        private List<Tuple<int, ITool>> mPermanentTools = new List<Tuple<int, ITool>>();
        private ITool mSelectedTool;

        /// <summary>
        /// The selected tool first, then the permanent ones by priority.
        /// </summary>
        private IEnumerable<ITool> Tools
        {
            // This is rebuilt on each call, so each event sees the current selection and permanent
            // list. OrderBy is stable, so equal priorities keep their list order. For example, a
            // selected tool S with permanent (2, A) and (1, B) gives S, B, A.
            get { return new[] { mSelectedTool }.Where(t => t != null).Concat(mPermanentTools.OrderBy(t => t.Item1).Select(t => t.Item2)); }
        }

        public void SetPermanentTools(List<Tuple<int, ITool>> _tools)
        {
            // A null list is stored as an empty one, so Tools never enumerates a null list.
            mPermanentTools = _tools ?? new List<Tuple<int, ITool>>();
        }

        public void SetTool(ITool _tool, int _priority)
        {
            // Calling this twice with the same tool unselects it; passing another tool replaces
            // the current one.
            mSelectedTool = mSelectedTool == _tool ? null : _tool;
        }

        public void ClearAllTools()
        {
            mPermanentTools = new List<Tuple<int, ITool>>();
            mSelectedTool = null;
        }

        /// <summary>
        /// Each handler forwards the event to every tool in the Tools order; an exception from one
        /// tool stops the tools after it.
        /// </summary>
        public void MouseEnter(object _sender, MouseEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseEnter(_sender, _e);
            }
        }

        public void MouseLeave(object _sender, MouseEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseLeave(_sender, _e);
            }
        }

        public void MouseMove(object _sender, MouseEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseMove(_sender, _e);
            }
        }

        public void MouseLeftButtonDown(object _sender, MouseButtonEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseLeftButtonDown(_sender, _e);
            }
        }

        public void MouseUp(object _sender, MouseButtonEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseUp(_sender, _e);
            }
        }

        public void MouseWheel(object _sender, MouseWheelEventArgs _e)
        {
            foreach (ITool tool in Tools)
            {
                tool.MouseWheel(_sender, _e);
            }
        }
    }

    /// <summary>
    /// A selectable tool as its button shows it.
    /// </summary>
    public interface ITool_VM
    {
        ITool DataObject { get; }

        int ToolPriority { get; }

        string Name { get; }
    }

    public class Tool_VM : ITool_VM
    {
        public Tool_VM(ITool _tool, int _priority)
        {
            DataObject = _tool;
            ToolPriority = _priority;
        }

        public ITool DataObject { get; }

        public int ToolPriority { get; }

        public string Name
        {
            get { return DataObject.Name; }
        }
    }

    /// <summary>
    /// The buttons of the selectable tools.
    /// </summary>
    public interface ITools_VM
    {
        ObservableCollection<ITool_VM> Tool_VMList { get; }

        void AddTools(IList<ITool> _tools, IToolsManager _manager);

        void ClearTools();
    }

    public class Tools_VM : ITools_VM
    {
        public ObservableCollection<ITool_VM> Tool_VMList { get; } = new ObservableCollection<ITool_VM>();

        public void AddTools(IList<ITool> _tools, IToolsManager _manager)
        {
            foreach (ITool tool in _tools)
            {
                // Each tool is wrapped with priority 1, and existing entries are kept, so adding
                // the same list twice lists its tools twice.
                Tool_VMList.Add(new Tool_VM(tool, 1));
            }
        }

        public void ClearTools()
        {
            Tool_VMList.Clear();
        }
    }
}
