using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DorroZo.Core
{
    /// <summary>
    /// Shows the wait cursor until the UI thread is idle again.
    /// </summary>
    public static class UiServices
    {
        private static bool _isBusy;

        public static void SetBusyState()
        {
            if (_isBusy) return;
            _isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                _isBusy = false;
                Mouse.OverrideCursor = null;
                ((DispatcherTimer)sender).Stop();
            }, dispatcher).Start();
        }
    }
}
