/*
 * Declares a timer action's contract: read its info, flag devices to run now, record the last run,
 * and check readiness.
 */
using WelraFenFramework.MainPluginTimer;

namespace DorroZo.Core.MainPluginTimer
{
    internal interface IUpdateTimerActionInfo
    {
        TimerActionInfo GetTimerActionInfo();

        void SetDevicesExecuteNow(bool executeNow);

        void UpdateLastActionExecution();

        bool CanExecute();
    }
}
