/*
 * Supplies the alarm simulator with MX3Plus command factories for entering and leaving
 * test-function mode, simulating, aborting and clearing alarms, and parsing DTMF monitor data. The
 * alarm list comes from MX3PlusCommands.AlarmSimulationTypes, and the keep-alive reuses the login
 * command.
 */
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.AlarmSimulator;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(AlarmSimConfig), typeof(MX3Plus))]
    public class Mx3PlusAlarmSimConfig : AlarmSimConfig
    {
        public Mx3PlusAlarmSimConfig()
        {
            AlarmTypesEnumType = typeof(MX3PlusCommands.AlarmSimulationTypes);
            // The lambda ignores its argument and returns false, so no calling interface can be
            // selected.
            CanSelectCallingInterface = _ => false;
            CreateAbortAlarmCommand = MX3PlusCommands.AbortSimulatedAlarm;
            CreateClearActiveAlarmCommand = MX3PlusCommands.ClearActiveAlarm;
            CreateEnterModeCommand = MX3PlusCommands.TestFunctionModeLogin;
            CreateExitModeCommand = MX3PlusCommands.TestFunctionModeLogout;
            // Queue polling is left unset here, as is PollInterval below.
            CreatePollQueueCommand = null;
            CreateSimulateAlarmCommand = MX3PlusCommands.SimulateAlarm;
            DtmfMonitorMode = Models.AlarmSimulator.DtmfMonitorMode.Listener;
            KeepAliveConfig = new KeepAliveConfig(MX3PlusCommands.TestFunctionModeLogin, 4000);
            ParseDtmfMessage = MX3PlusCommands.ParseDtmfMonitorData;
            PollInterval = null;
        }
    }
}
