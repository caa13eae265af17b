/*
 * Supplies the SL6 settings for the alarm simulator. Most entries are method groups from
 * SL6Commands, stored as delegates rather than invoked here, covering test-mode login and logout,
 * simulating, aborting and clearing alarms, reading main unit status, and parsing DTMF monitor
 * data. The rest set the alarm type enum, the listener DTMF mode, and the keep-alive and polling
 * values.
 */
using System;
using ValviMex.Localization;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.AlarmSimulator;
using AlvoRia.Services.DeviceConfigurationBackup;
using AlvoRia.Services.KeepAlivePoll;

namespace AlvoRia.Products
{
    [ContextResolution(typeof(AlarmSimConfig), typeof(SL6))]
    public class SL6AlarmSimConfig : AlarmSimConfig
    {
        public SL6AlarmSimConfig()
        {
            this.AlarmTypesEnumType = typeof(SL6Commands.AlarmSimulationTypes);

            // Version compares the minor number as an integer: 4.9 has minor 9, which is below 80,
            // so it returns false, while 4.80, 4.100 and 5.0 return true.
            this.CanSelectCallingInterface = deviceInfo => deviceInfo.FirmwareVersion >= new Version(4, 80);

            this.CreateAbortAlarmCommand = SL6Commands.AbortSimulatedAlarm;

            this.CreateClearActiveAlarmCommand = SL6Commands.ClearActiveAlarm;

            this.CreateEnterModeCommand = SL6Commands.TestFunctionModeLogin;

            this.CreateExitModeCommand = SL6Commands.TestFunctionModeLogout;

            // Left null, so this product supplies no queue poll command and no poll interval.
            this.CreatePollQueueCommand = null;

            this.CreateSimulateAlarmCommand = SL6Commands.SimulateAlarm;

            this.DtmfMonitorMode = Models.AlarmSimulator.DtmfMonitorMode.Listener;

            // Keep-alive reuses the login command instead of a separate keep-alive command.
            this.KeepAliveConfig = new KeepAliveConfig(SL6Commands.TestFunctionModeLogin, 3000);

            this.ParseDtmfMessage = SL6Commands.ParseDtmfMonitorData;

            this.PollInterval = null;

            this.PollInterfaceInterval = 1500;

            this.CreateReadMainUnitStatus = SL6Commands.ReadMainUnitStatus;

        }
    }
}
