using System;
using System.ComponentModel;
using System.Windows;

namespace DorroZo.Core.Loader
{
    /// <summary>
    /// Runs work off the UI thread while the owner control is disabled and shows a busy message,
    /// then calls back on the UI thread.
    /// </summary>
    public class Loader
    {
        private readonly FrameworkElement _owner;
        private readonly string _message;

        public Loader(object owner, string message)
        {
            _owner = owner as FrameworkElement;
            _message = message;
        }

        public void RunAsync(Action work, Action onCompleted)
        {
            var worker = new BackgroundWorker();
            var ownerWasEnabled = _owner?.IsEnabled ?? true;
            var ownerCursor = _owner?.Cursor;
            if (_owner != null)
            {
                _owner.IsEnabled = false;
                _owner.Cursor = System.Windows.Input.Cursors.Wait;
                _owner.ToolTip = _message;
            }
            worker.DoWork += (sender, e) => work();
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (_owner != null)
                {
                    _owner.IsEnabled = ownerWasEnabled;
                    _owner.Cursor = ownerCursor;
                    _owner.ToolTip = null;
                }
                if (e.Error != null)
                {
                    Global.Instance.Logger.Error(e.Error, _message);
                    MessageBox.Show(e.Error.Message, _message, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                onCompleted?.Invoke();
            };
            worker.RunWorkerAsync();
        }
    }
}
