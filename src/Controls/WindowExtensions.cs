using System.Windows;

namespace Telvivel.Controls
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Places the window in the middle of the owner, or of the screen without one. A window without
        /// a size of its own takes half of the owner's.
        /// </summary>
        public static void CenterInWindow(this Window _window, Window _owner)
        {
            if (_owner == null || !_owner.IsLoaded)
            {
                _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            _window.WindowStartupLocation = WindowStartupLocation.Manual;
            if (double.IsNaN(_window.Width)) _window.Width = _owner.ActualWidth / 2;
            if (double.IsNaN(_window.Height)) _window.Height = _owner.ActualHeight / 2;
            _window.Left = _owner.Left + (_owner.ActualWidth - _window.Width) / 2;
            _window.Top = _owner.Top + (_owner.ActualHeight - _window.Height) / 2;
        }
    }
}
