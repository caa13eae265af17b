/*
 * Supplies the alarm-simulation settings for SL6Plus units, paired with AlarmSimConfig and SL6Plus
 * through the ContextResolution attribute. The constructor fills every command factory from
 * SL6PlusCommands and uses the poller mode to monitor DTMF data.
 */
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.AlarmSimulator;
using System;

namespace AlvoRia.Models.Products
{
    [ContextResolution(typeof(AlarmSimConfig), typeof(SL6Plus))]
    public class Sl6PlusAlarmSimConfig : AlarmSimConfig
    {
        public Sl6PlusAlarmSimConfig()
        {
            AlarmTypesEnumType = typeof(SL6PlusCommands.AlarmSimulationTypes);
            // Only firmware 4.80 or newer may pick the calling interface. Version compares minor
            // numbers as integers, so 4.9 has minor 9 and gives false, while 4.80 and 4.100 give
            // true.
            CanSelectCallingInterface = (deviceInfo) => deviceInfo.FirmwareVersion >= new Version(4, 80);
            DtmfMonitorMode = AlvoRia.Models.AlarmSimulator.DtmfMonitorMode.Poller;
            PollInterval = 500;
            PollInterfaceInterval = 1500;

            CreateReadMainUnitStatus = SL6PlusCommands.ReadMainUnitStatus;
            CreateAbortAlarmCommand = SL6PlusCommands.AbortSimulatedAlarm;
            CreateClearActiveAlarmCommand = SL6PlusCommands.ClearActiveAlarm;
            CreateSimulateAlarmCommand = SL6PlusCommands.SimulateAlarm;
            CreatePollQueueCommand = SL6PlusCommands.DtmfMonitorDataPollQueue;
            CreateEnterModeCommand = SL6PlusCommands.TestFunctionModeLogin;
            CreateExitModeCommand = SL6PlusCommands.TestFunctionModeLogout;
            // The keep-alive re-sends the login command, with 3000 as its interval value.
            KeepAliveConfig = new KeepAliveConfig(SL6PlusCommands.TestFunctionModeLogin, 3000);
            ParseDtmfMessage = null;
        }
    }
}
