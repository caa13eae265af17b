/*
 * One control entry: an integer id with a data object of any type, used as the body element of
 * SetDeviceConfigurationRequest and as the list element GetDeviceConfiguration returns.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	public class Control
	{
		[Body("controlId", false)]
		public int ControlId { get; set; }

		[Body("controlData", false)]
		public object ControlData { get; set; }

		public Control(int controlId, object controlData)
		{
			ControlId = controlId;
			ControlData = controlData;
		}
	}
}
