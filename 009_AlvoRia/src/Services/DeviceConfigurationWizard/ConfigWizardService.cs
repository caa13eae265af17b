/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace AlvoRia.Services.DeviceConfigurationWizard
{
	internal class ConfigWizardService
	{
		public ConfigWizardService()
		{
		}
	}
}
