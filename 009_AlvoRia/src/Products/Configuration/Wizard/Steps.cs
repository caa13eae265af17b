/*
 * Defines wizard steps as lists of items that each lazily build one UI control, plus the item
 * kinds that wizards use. A Step builds its items' controls with BuildUi and looks items up by Id.
 * After input, it writes the parameter of each item that has one to the unit through the
 * configuration handler. Prompt items wrap a string, numeric or option control they create
 * themselves, while Setting wraps an existing parameter control fetched from the handler by ID. A
 * Wizard holds the handler and the first step, and later steps are reached through GetNextStep.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlvoRia.ViewModels.Controls;

namespace AlvoRia.Products.Configuration.Wizard
{
    public abstract class Step
    {
        public abstract Step GetNextStep();
        public Step Parent { get; set; }
        public List<WizardItem> Items { get; set; }

        public bool HasInputError { get; set; }

        public void BuildUi(ConfigurationHandler configurationHandler)
        {
            foreach (var item in Items)
                item.EnsureUiBuilt(configurationHandler);
        }
        /// <summary>
        /// Returns the first item with that Id, or null when there is none or it isn't a T.
        /// </summary>
        public T GetWizardItem<T>(string id) where T : WizardItem
        {
            return Items.Find(wi => wi.Id == id) as T;
        }

        /// <summary>
        /// Writes one parameter at a time, in item order, awaiting each before the next; items that
        /// return no parameter are skipped, as is every WizardItem that doesn't override
        /// GetConfigurationParameter.
        /// </summary>
        public virtual async Task SyncMobile2Unit(ConfigurationHandler configurationHandler)
        {
            foreach (var setting in Items)
            {
                var parameter = setting.GetConfigurationParameter();
                if (parameter == null)
                    continue;
                await configurationHandler.WriteParameter(parameter);
            }
        }
        public virtual bool HasInputErrors() { return false; }
        public virtual void ProcessInput() { }

        public virtual Task<Step> GetNextStepAsync() { return Task.FromResult<Step>(null); }
    }

    internal class StringPrompt : WizardItem
    {
        private string LabelStrId { get; set; }
        private string DescripionStrId { get; set; }
        private string DefaultValue { get; set; }
        private string StringControlSubTypeName { get; set; }
        public string Value
        {
            // Reads the control built by BuildUi, so the UI must be built first.
            get { return ((StringControl)UiItem).Value; }
        }
        public StringPrompt(string id, string labelStrId, string descriptionStrId, string defaultValue, string stringControlSubTypeName)
        {
            Id = id;
            LabelStrId = labelStrId;
            DescripionStrId = descriptionStrId;
            DefaultValue = defaultValue;
            StringControlSubTypeName = stringControlSubTypeName;
        }

        /// <summary>
        /// SubTypeName is set in the initializer, before Initialize, which builds the subtype from
        /// it; the default value is assigned without pattern checking.
        /// </summary>
        protected override void BuildUi(ConfigurationHandler configurationHandler)
        {
            UiItem = new StringControl
            {
                Name = LabelStrId,
                Description = DescripionStrId,
                Value = DefaultValue,
                SubTypeName = StringControlSubTypeName,
            };
            ((StringControl)UiItem).Initialize(null, configurationHandler);
        }

    }

    internal class NumberPrompt : WizardItem
    {
        private string LabelStrId { get; set; }
        private string DescripionStrId { get; set; }
        private uint DefaultValue { get; set; }
        private uint Min { get; set; }
        private uint Max { get; set; }
        public uint Value
        {
            // Cast to uint from the control's value; UiItem is null until BuildUi has run.
            get { return (uint)((NumericControl)UiItem).Value; }
        }
        public NumberPrompt(string id, string labelStrId, string descriptionStrId, uint defaultValue, uint min, uint max)
        {
            Id = id;
            LabelStrId = labelStrId;
            DescripionStrId = descriptionStrId;
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Unlike StringPrompt, this control gets no Initialize call here.
        /// </summary>
        protected override void BuildUi(ConfigurationHandler configurationHandler)
        {
            UiItem = new NumericControl
            {
                Name = LabelStrId,
                Description = DescripionStrId,
                Value = DefaultValue,
                Min = Min,
                Max = Max
            };
        }
    }

    /// <summary>
    /// Keys are unboxed to int when the options are filled, so TKey must be int or an enum whose
    /// underlying type is int.
    /// </summary>
    public class OptionPrompt<TKey> : WizardItem
    {
        private string LabelStrId { get; set; }
        private string DescripionStrId { get; set; }
        private Dictionary<TKey, string> Dict { get; set; }
        private TKey DefaultValue { get; set; }
        public TKey Value
        {
            get { return (TKey)(object)((OptionsControl)UiItem).Value; }
        }
        public OptionPrompt(string id, string labelStrId, string descriptionStrId, Dictionary<TKey, string> dict, TKey defaultValue)
        {
            Id = id;
            LabelStrId = labelStrId;
            DescripionStrId = descriptionStrId;
            Dict = dict;
            DefaultValue = defaultValue;
        }

        protected override void BuildUi(ConfigurationHandler configurationHandler)
        {
            UiItem = new OptionsControl
            {
                Name = LabelStrId,
                Description = DescripionStrId,
            };

            foreach (var kvp in Dict)
            {
                ((OptionsControl)UiItem).Options.Add((int)(object)kvp.Key, kvp.Value);
            }
            ((OptionsControl)UiItem).SetValue(DefaultValue);
        }
    }

    public class Info : WizardItem
    {
        public string StrId { get; set; }
        public bool Important { get; set; }
        public Info(string strId, bool important = false, bool hideWhenDisabled = true)
        {
            StrId = strId;
            Important = important;
        }

        protected override void BuildUi(ConfigurationHandler configurationHandler)
        {
            UiItem = new ListInformation() { Text = StrId, Important = Important };
        }
    }

    /// <summary>
    /// Shows an existing parameter control from the configuration handler under a wizard-specific
    /// name.
    /// </summary>
    public class Setting : WizardItem
    {
        public string PId { get; set; }
        public Setting(string pId)
        {
            PId = pId;
        }
        public Setting(string pId, string name)
        {
            PId = pId;
            this.name = name;
        }

        private ParameterBaseControl _pbc;
        private string name;

        protected override void BuildUi(ConfigurationHandler configurationHandler)
        {
            // The control is looked up once and cached; when it is marked Removed, UiItem stays
            // null, so EnsureUiBuilt calls this again on later builds and reuses the cached
            // control.
            _pbc = _pbc ?? configurationHandler.GetChild<ParameterBaseControl>(PId);
            if (!_pbc.Removed)
            {
                UiItem = _pbc;
                ((ParameterBaseControl)UiItem).WizardName = name;
            }
        }

        /// <summary>
        /// Gives SyncMobile2Unit the cached control, which is null until BuildUi has run.
        /// </summary>
        public override ParameterBaseControl GetConfigurationParameter()
        {
            return _pbc;
        }
    }

    /// <summary>
    /// Subclasses set Trunk, the first step, and may override Initialize, which does nothing here.
    /// </summary>
    public abstract class Wizard : IWizard
    {
        public Step Trunk { get; protected set; }
        public ConfigurationHandler ConfigurationHandler { get; private set; }

        protected Wizard(ConfigurationHandler configurationHandler)
        {
            ConfigurationHandler = configurationHandler;
        }
        public virtual void Initialize()
        { }
    }

}
