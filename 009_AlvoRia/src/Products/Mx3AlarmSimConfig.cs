/*
 * Supplies the alarm simulator with MX3 command factories for entering and leaving test-function
 * mode, simulating, aborting and clearing alarms, and parsing DTMF monitor data. The alarm list
 * comes from MX3Commands.AlarmSimulationTypes, and the keep-alive reuses the login command.
 */
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.AlarmSimulator;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(AlarmSimConfig), typeof(MX3))]
    public class Mx3AlarmSimConfig : AlarmSimConfig
    {
        public Mx3AlarmSimConfig()
        {
            AlarmTypesEnumType = typeof(MX3Commands.AlarmSimulationTypes);
            // The lambda ignores its argument and returns false, so no calling interface can be
            // selected.
            CanSelectCallingInterface = _ => false;
            CreateAbortAlarmCommand = MX3Commands.AbortSimulatedAlarm;
            CreateClearActiveAlarmCommand = MX3Commands.ClearActiveAlarm;
            CreateEnterModeCommand = MX3Commands.TestFunctionModeLogin;
            CreateExitModeCommand = MX3Commands.TestFunctionModeLogout;
            // Queue polling is left unset here, as is PollInterval below.
            CreatePollQueueCommand = null;
            CreateSimulateAlarmCommand = MX3Commands.SimulateAlarm;
            DtmfMonitorMode = Models.AlarmSimulator.DtmfMonitorMode.Listener;
            KeepAliveConfig = new KeepAliveConfig(MX3Commands.TestFunctionModeLogin, 4000);
            ParseDtmfMessage = MX3Commands.ParseDtmfMonitorData;
            PollInterval = null;
        }
    }
}
