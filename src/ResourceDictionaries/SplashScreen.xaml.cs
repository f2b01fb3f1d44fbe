/*
 * Shows a window that pages through content in a frame with next and previous commands and can
 * close itself after an optional delay. A non-null expire time, in milliseconds as passed to
 * Thread.Sleep, arms the auto-close. Any mouse press or navigation click disarms it through
 * ResetTimeout. The page shown in the frame is given the frame's DataContext whenever a page loads
 * or that context changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VM;
using System.Windows.Navigation;
using System.Windows.Input;
using Telvivel.Commands;

namespace Telvivel.ResourceDictionaries
{
    /// <summary>
    /// Interaktionslogik für SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Read by the background wait after it sleeps. If ResetTimeout cleared it before then, the
        /// window stays open.
        /// </summary>
        private Boolean mCloseAfterTimeOut = false;
        private Int32? mTimeOut = null;

        private NavigationCommand mNextPageCmd;
        private NavigationCommand mPrevPageCmd; 

        public SplashScreen(Int32? _expire_time)
        {
            mTimeOut = _expire_time;
            if (mTimeOut != null)
            {
                mCloseAfterTimeOut = true;
            }

            InitializeComponent();
        }

        public void ResetTimeout()
        {
            mCloseAfterTimeOut = false;
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Forces Cancel to false without calling the base handler, so closing is never vetoed
            // here.
            e.Cancel = false;
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            ResetTimeout();
            mPrevPageCmd.Execute(null);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            ResetTimeout();
            mNextPageCmd.Execute(null);
        }

        private void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // Constructs the next and previous commands from the SplashScreen_VM in DataContext
            // and the frame. They are built only once the window has loaded, so Next_Click and
            // Previous_Click depend on Loaded having run first.
            mNextPageCmd = new NavigateNextCommand(DataContext as SplashScreen_VM, frame);
            mPrevPageCmd = new NavigatePreviousCommand(DataContext as SplashScreen_VM, frame);

            if (mTimeOut != null)
            {
                // The wait runs on a pool thread so the UI stays responsive. Close is marshalled
                // back through the application dispatcher because a window can only be closed on
                // its UI thread.
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(mTimeOut.Value);
                    if (mCloseAfterTimeOut)
                    {
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            Close();
                        });
                    }
                });
            }
        }

        private void SplashScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetTimeout();
            // DragMove requires the left button to be down, so it is only called for that button.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void SplashScreenResource_KeyDown(object _sender, KeyEventArgs _e)
        {
            if (_e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void frameContent_LoadCompleted(object _sender, NavigationEventArgs _e)
        {
            UpdateFrameDataContext(_sender);
        }

        private void frameContent_DataContextChanged(object _sender, DependencyPropertyChangedEventArgs _e)
        {
            UpdateFrameDataContext(_sender);
        }

        private void UpdateFrameDataContext(Object _sender)
        {
            var lFrameworkElement = frame.Content as FrameworkElement;
            if (lFrameworkElement == null) return;
            // Frame content does not inherit the frame's DataContext, so it is copied onto the
            // page.
            lFrameworkElement.DataContext = frame.DataContext;
        }
    }
}
