using System;
using System.Collections.Generic;
using System.Threading;
using WelraFenCWA.Logging;

namespace WelraFenFramework.MainPluginTimer
{
    /// <summary>
    /// The plug-in's periodic scheduler: every base tick it runs each action that is due, one
    /// after the other, and records the run. A tick that comes while the last one is still running
    /// is skipped.
    /// </summary>
    public class MainPluginTimer : IDisposable
    {
        private readonly List<AutomateIntervalTimedAction> _actions = new List<AutomateIntervalTimedAction>();
        private readonly Logger _logger = new Logger();
        private readonly int _intervalSeconds;
        private Timer _timer;
        private int _running;

        public MainPluginTimer(int intervalSeconds)
        {
            _intervalSeconds = Math.Max(1, intervalSeconds);
        }

        public void AddIntervalTimedAction(AutomateIntervalTimedAction action)
        {
            lock (_actions) _actions.Add(action);
        }

        public void Start()
        {
            _timer = new Timer(_ => Tick(), null, TimeSpan.Zero, TimeSpan.FromSeconds(_intervalSeconds));
        }

        public void Stop()
        {
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Tick()
        {
            if (Interlocked.Exchange(ref _running, 1) == 1) return;
            try
            {
                List<AutomateIntervalTimedAction> actions;
                lock (_actions) actions = new List<AutomateIntervalTimedAction>(_actions);
                foreach (var action in actions)
                {
                    try
                    {
                        if (!action.CanExecute()) continue;
                        _logger.Info("Running timer action " + action.ActionName);
                        action.Execute();
                        action.UpdateLastActionExecution();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Timer action " + action.ActionName + " failed");
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
