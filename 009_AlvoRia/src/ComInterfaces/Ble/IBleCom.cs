namespace AlvoRia.ComInterfaces.Ble
{
    /// <summary>
    /// The link to a device over BLE, through its service's Tx and Rx characteristics.
    /// </summary>
    public interface IBleCom : IComIf
    {
    }
}
