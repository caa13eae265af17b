/*
 * Base for wizard items: BuildUi creates UiItem on demand, and EnsureUiBuilt calls it only while
 * UiItem is null.
 */
namespace AlvoRia.Products.Configuration.Wizard
{
    public abstract class WizardItem
    {
        protected abstract void BuildUi(ConfigurationHandler configurationHandler);
        public object UiItem { get; protected set; }

        public void EnsureUiBuilt(ConfigurationHandler configurationHandler)
        {
            if (UiItem == null)
            {
                BuildUi(configurationHandler);
            }
        }

        public string Id { get; protected set; }
        /// <summary>
        /// Null by default; overrides supply the parameter that a step writes to the unit.
        /// </summary>
        public virtual ParameterBaseControl GetConfigurationParameter()
        {
            return null;
        }
    }
}
