using System;
using AlvoRia.ComInterfaces;
using AlvoRia.Extensions;
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Products.Data;

namespace AlvoRia.Services.AlarmSimulator
{
    /// <summary>
    /// The simulator requires CreateSimulateAlarmCommand, CreateAbortAlarmCommand,
    /// CreateClearActiveAlarmCommand, CreateExitModeCommand and CanSelectCallingInterface, and
    /// invokes them without null checks. Listener mode also needs ParseDtmfMessage, which returns
    /// null for unrelated messages. Poller mode needs CreatePollQueueCommand and PollInterval. Both
    /// intervals are milliseconds. Every member of AlarmTypesEnumType needs a DisplayAttribute
    /// whose Value is a localizer key. Without CreateEnterModeCommand, starting does nothing beyond
    /// the BLE subscription.
    /// </summary>
    public class AlarmSimConfig
    {
        public const int DtmfMonitorEnumValue = -1;

        /// <summary>
        /// Interval for polling events such as date updates, alarm simulation statuses, etc.
        /// </summary>
        public int? PollInterval { get; set; }

        /// <summary>
        /// Polling interval for currently available calling interfaces for alarms, i.e.
        /// AUTO, GSM, PSTN
        /// </summary>
        public int? PollInterfaceInterval { get; set; }

        /// <summary>
        /// Type of enumeration class which lists the alarm types which may be generated
        /// </summary>
        public Type AlarmTypesEnumType { get; set; }

        /// <summary>
        /// Polling or listening mode to be used for DTMF monitoring
        /// </summary>
        public DtmfMonitorMode? DtmfMonitorMode { get; set; }

        /// <summary>
        /// Keep alive configuration (timeouts, commands, etc.)
        /// </summary>
        public KeepAliveConfig KeepAliveConfig { get; set; }

        /// <summary>
        /// Command creation for starting up alarm simulation mode
        /// </summary>
        public Func<SerialDataCommand> CreateEnterModeCommand { get; set; }

        /// <summary>
        /// Command creation for exiting alarm simulation mode
        /// </summary>
        public Func<SerialDataCommand> CreateExitModeCommand { get; set; }

        /// <summary>
        /// Command creation for aborting on-going alarm
        /// </summary>
        public Func<SerialDataCommand> CreateAbortAlarmCommand { get; set; }

        /// <summary>
        /// Command creation for clearing active alarm.
        /// </summary>
        public Func<SerialDataCommand> CreateClearActiveAlarmCommand { get; set; }

        /// <summary>
        /// Command creation for reading main unit status
        /// </summary>
        public Func<SerialDataCommand> CreateReadMainUnitStatus { get; set; }

        /// <summary>
        /// Command creation for simulating alarm
        /// </summary>
        public Func<Enum, string, SimulateAlarmCommand.CallingInterface, SimulateAlarmCommand> CreateSimulateAlarmCommand { get; set; }

        /// <summary>
        /// Command creation for polling for new events related to DTMF monitoring mode
        /// </summary>
        public Func<SerialDataCommand<DtmfMonitorDataBody>> CreatePollQueueCommand { get; set; }

        /// <summary>
        /// Parse SlProtocolMessage and generate DtmfMonitorData
        /// </summary>
        public Func<SlProtocolMessage, DtmfMonitorData> ParseDtmfMessage { get; set; }

        /// <summary>
        /// Function for checking if product can change the calling interface on simulated alarm
        /// </summary>
        public Func<DeviceInfo, bool> CanSelectCallingInterface { get; set; }
    }
}
