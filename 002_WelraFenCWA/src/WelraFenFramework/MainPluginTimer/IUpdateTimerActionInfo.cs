using SyvoRo.Core;

namespace WelraFenFramework.MainPluginTimer
{
    /// <summary>
    /// Contract for a timer action that can be forced to run now and records when it last ran.
    /// </summary>
    interface IUpdateTimerActionInfo
    {
        // ReSharper disable once UnusedMemberInSuper.Global
        TimerActionInfo GetTimerActionInfo();
        void SetDevicesExecuteNow(bool executeNow);
        void UpdateLastActionExecution();
        /// <summary>
        /// Callers check this before running the action.
        /// </summary>
        bool CanExecute();
    }
}
