/*
 * Alarm simulator settings for MX2, SL1 and SL2. Entering and leaving the mode uses
 * test-function-mode login and logout, and the same login serves as keep-alive with value 4000.
 * Alarms are raised, aborted and cleared with family commands, and DTMF data is read in listener
 * mode through the family parser.
 */
using AlvoRia.Models.AlarmSimulator;
using AlvoRia.Models.KeepAlivePoll;
using AlvoRia.Models.Products;
using AlvoRia.Products.CommonSerialDataCommands;
using AlvoRia.Services.AlarmSimulator;

namespace AlvoRia.Products
{
	[ContextResolution(typeof(AlarmSimConfig), typeof(MX2))]
	[ContextResolution(typeof(AlarmSimConfig), typeof(SL1))]
	[ContextResolution(typeof(AlarmSimConfig), typeof(SL2))]
	public class Mx2FamilyAlarmSimConfig : AlarmSimConfig
	{
		public Mx2FamilyAlarmSimConfig()
		{
			AlarmTypesEnumType = typeof(MX2FamilyCommands.AlarmSimulationTypes);
			// The lambda ignores the device info, so calling interface selection is off for each
			// device of these types.
			CanSelectCallingInterface = deviceInfo => false;
			CreateAbortAlarmCommand = MX2FamilyCommands.AbortSimulatedAlarm;
			CreateClearActiveAlarmCommand = MX2FamilyCommands.ClearActiveAlarm;
			CreateEnterModeCommand = MX2FamilyCommands.TestFunctionModeLogin;
			CreateExitModeCommand = MX2FamilyCommands.TestFunctionModeLogout;
			CreatePollQueueCommand = null; // n/a for MX2 Family
			CreateSimulateAlarmCommand = MX2FamilyCommands.SimulateAlarm;
			DtmfMonitorMode = Models.AlarmSimulator.DtmfMonitorMode.Listener;
			KeepAliveConfig = new KeepAliveConfig(MX2FamilyCommands.TestFunctionModeLogin, 4000);
			ParseDtmfMessage = MX2FamilyCommands.ParseDtmfMonitorData;
			PollInterval = null; // n/a for MX2 Family
		}
	}
}
