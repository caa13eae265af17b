/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace AlvoRia.Services.DeviceConfigV2
{
	internal class DeviceConfigService
	{
		public DeviceConfigService()
		{
		}
	}
}
