/*
 * Supplies the alarm simulator with S3000 command factories for entering and leaving test-function
 * mode, simulating, aborting and clearing alarms, and parsing DTMF monitor data. The alarm list
 * comes from S3000Commands.AlarmSimulationTypes, and the keep-alive reuses the login command.
 */
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Services.AlarmSimulator;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(AlarmSimConfig), typeof(S3000))]
    public class S3000AlarmSimConfig : AlarmSimConfig
    {
        public S3000AlarmSimConfig()
        {
            AlarmTypesEnumType = typeof(S3000Commands.AlarmSimulationTypes);
            // The lambda ignores its argument and returns false, so no calling interface can be
            // selected.
            CanSelectCallingInterface = _ => false;
            CreateAbortAlarmCommand = S3000Commands.AbortSimulatedAlarm;
            CreateClearActiveAlarmCommand = S3000Commands.ClearActiveAlarm;
            CreateEnterModeCommand = S3000Commands.TestFunctionModeLogin;
            CreateExitModeCommand = S3000Commands.TestFunctionModeLogout;
            // Queue polling is left unset here, as is PollInterval below.
            CreatePollQueueCommand = null;
            CreateSimulateAlarmCommand = S3000Commands.SimulateAlarm;
            DtmfMonitorMode = Models.AlarmSimulator.DtmfMonitorMode.Listener;
            KeepAliveConfig = new KeepAliveConfig(S3000Commands.TestFunctionModeLogin, 4000);
            ParseDtmfMessage = S3000Commands.ParseDtmfMonitorData;
            PollInterval = null;
        }
    }
}
