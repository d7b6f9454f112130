/*
 * Declares the same four-method timer action contract, in the framework's own namespace.
 */
namespace WelraFenFramework.MainPluginTimer
{
    internal interface IUpdateTimerActionInfo
    {
        TimerActionInfo GetTimerActionInfo();

        void SetDevicesExecuteNow(bool executeNow);

        void UpdateLastActionExecution();

        bool CanExecute();
    }
}
