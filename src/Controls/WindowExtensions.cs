using System.Windows;

namespace Telvivel.Controls
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Places the window in the middle of the owner, or of the screen without one.
        /// </summary>
        public static void CenterInWindow(this Window _window, Window _owner)
        {
            if (_owner == null || !_owner.IsLoaded)
            {
                _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            _window.WindowStartupLocation = WindowStartupLocation.Manual;
            _window.Left = _owner.Left + (_owner.ActualWidth - _window.Width) / 2;
            _window.Top = _owner.Top + (_owner.ActualHeight - _window.Height) / 2;
        }
    }
}
