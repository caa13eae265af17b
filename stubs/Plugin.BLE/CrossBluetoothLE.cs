// Stand-in for the Plugin.BLE package's entry point and its Android implementation, which no registry
// serves here. The radio is the device stand-in (AlvoRia.DeviceSimulator): a scan finds its BLE
// devices, a connect links to one, writes to its Tx characteristic reach it and its answers come
// back as Rx notifications.
using System;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Simulated;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<IBluetoothLE> current = new Lazy<IBluetoothLE>(() => new SimulatedBluetoothLE());

        public static IBluetoothLE Current => current.Value;
    }
}

namespace Plugin.BLE.Simulated
{
    public class SimulatedBluetoothLE : IBluetoothLE
    {
        public SimulatedBluetoothLE()
        {
            Adapter = new SimulatedAdapter(this);
        }

        /// <summary>
        /// The phone's Bluetooth switch: On, unless ALVORIA_BLUETOOTH names another state (e.g. Off).
        /// The host may change it at run time; while it is not On, scans find nothing and connects fail.
        /// </summary>
        public static BluetoothState RadioState { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("ALVORIA_BLUETOOTH"), true, out BluetoothState state) ? state : BluetoothState.On;

        public BluetoothState State => RadioState;

        public IAdapter Adapter { get; }
    }
}
