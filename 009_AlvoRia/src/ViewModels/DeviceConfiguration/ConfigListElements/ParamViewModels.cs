/*
 * Turns configuration items into list rows and ties each row's tap to the way its value is edited.
 * Text, number and option rows use dialogs that return a result directly. Colour, bit mask and
 * sound rows push a picker screen through the messenger hub, and subscribe beforehand to the
 * message that picker publishes. Those editors end in ParamViewModelBase.Apply, which lets the
 * control's SetValue accept or refuse the value. The switch row writes straight from its setter,
 * and group rows hand themselves to a callback that opens them.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Products.Configuration;
using AlvoRia.Services.DeviceSoundIndexFileSystem;
using AlvoRia.Services.UserDialogs;
using AlvoRia.ViewModels.BitMaskPicker;
using AlvoRia.ViewModels.ColorPicker;
using AlvoRia.ViewModels.FilePicker;

namespace AlvoRia.ViewModels.DeviceConfiguration.ConfigListElements
{
    /// <summary>
    /// A group of the configuration; a tap opens it.
    /// </summary>
    public class ItemGroupViewModel : ConfigItemViewModelBase, IClickableConfigItemViewModel
    {
        private readonly Action<string, object> pushGroup;
        /// <summary>
        /// The constructor takes a GroupControl, so this cast holds unless ConfigurationItem is
        /// later replaced with another type.
        /// </summary>
        private GroupControl Group => (GroupControl)ConfigurationItem;

        public string Text => localizer[Group.Name];
        /// <summary>
        /// An empty or null description gives null rather than a lookup of an empty key.
        /// </summary>
        public string Description => string.IsNullOrEmpty(Group.Description) ? null : localizer[Group.Description];
        public string Icon => Group.Icon;
        public bool Enabled => Group.Enabled;

        public ItemGroupViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, GroupControl group, Action<string, object> pushGroup)
            : base(configurationHandler, localizer, group)
        {
            this.pushGroup = pushGroup;
        }

        public void Clicked()
        {
            // Passes the localized title and the group itself; opening it is left to the pushGroup
            // callback supplied by the list.
            pushGroup(Text, Group);
        }
    }

    /// <summary>
    /// A colour, picked in the colour picker.
    /// </summary>
    public class ColorPickerParamViewModel : ParamViewModelBase
    {
        private readonly IMessengerHub messengerHub;
        private ColorPickerControl ColorControl => (ColorPickerControl)ConfigurationItem;

        public System.Drawing.Color Color => ColorControl.Color;

        public ColorPickerParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, ColorPickerControl colorPickerControl, IMessengerHub messengerHub)
            : base(configurationHandler, localizer, colorPickerControl)
        {
            this.messengerHub = messengerHub;
        }

        public override void Clicked()
        {
            // Declared before Subscribe so the handler can refer to the token that Subscribe
            // returns.
            SubscriptionToken token = null;
            token = messengerHub.Subscribe<ColorPickedMessage>((sender, message) =>
            {
                // Disposed first, so the subscription handles only the first picked colour.
                token.Dispose();
                Apply(() => ColorControl.SetValue(message.Color));
            });
            // The subscription is made before the push, so the handler is in place whatever the
            // picker publishes once it is open.
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(ColorPickerViewModel), PushSettings.None, new ColorPickerViewModel.Config(ColorControl)));
        }
    }

}

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    /// <summary>
    /// A text or number the user types.
    /// </summary>
    public class StringValueParamViewModel : ParamViewModelBase
    {
        private readonly IUserDialogs userDialogs;

        public StringValueParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, ParameterBaseControl parameter, IUserDialogs userDialogs)
            : base(configurationHandler, localizer, parameter)
        {
            this.userDialogs = userDialogs;
        }

        public override async void Clicked()
        {
            // The prompt starts with the parameter's EditText and uses its keyboard type when the
            // parameter implements IKeyboardPrompt, else the default input type.
            var result = await userDialogs.PromptAsync(new PromptConfig
            {
                Title = Text,
                Message = localizer[Parameter.Terms],
                Text = Parameter.EditText,
                InputType = Parameter is IKeyboardPrompt keyboardPrompt ? keyboardPrompt.KeyboardPromptType : InputType.Default,
                OkText = localizer["OK"],
                CancelText = localizer["CANCEL"]
            });
            if (result.Ok)
            {
                // An OK passes the raw text to SetValue, which decides whether it is accepted; a
                // cancel leaves the parameter untouched.
                Apply(() => Parameter.SetValue(result.Text));
            }
        }
    }

    /// <summary>
    /// One of the options of a list.
    /// </summary>
    public class SelectValueParamViewModel : ParamViewModelBase
    {
        private readonly IUserDialogs userDialogs;
        private OptionsControl Options => (OptionsControl)ConfigurationItem;

        /// <summary>
        /// Option names are localization keys, so the shown value is localized here as the picker
        /// entries are below.
        /// </summary>
        public override string Value => localizer[Options.ListText];

        public SelectValueParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, OptionsControl options, IUserDialogs userDialogs)
            : base(configurationHandler, localizer, options)
        {
            this.userDialogs = userDialogs;
        }

        public override async void Clicked()
        {
            // The names are listed in the order of Options.Values, and KeyIndex preselects one of
            // them. The chosen index goes back to SetKeyIndex, so both sides must use that same
            // order.
            var result = await userDialogs.PickerDialog(Text, Options.Options.Values.Select(name => localizer[name]), localizer["CANCEL"], Options.KeyIndex);
            if (result.Ok)
            {
                Apply(() => Options.SetKeyIndex(result.Index));
            }
        }
    }

    /// <summary>
    /// A yes or no the user switches.
    /// </summary>
    public class BoolValueParamViewModel : ConfigItemViewModelBase, Controls.ISwitchViewModel
    {
        private BoolControl Box => (BoolControl)ConfigurationItem;

        public string Text => localizer[Box.Name];
        public string Icon => Box.Icon;
        public bool Enabled => !Box.ReadOnly;

        public bool Value
        {
            get => Box.Value;
            set
            {
                // Nothing is written when the switch reports the value it already has, or when
                // SetValue refuses it.
                if (value != Box.Value && Box.SetValue(value))
                {
                    Write();
                }
            }
        }

        public BoolValueParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, BoolControl box)
            : base(configurationHandler, localizer, box)
        {
        }

        /// <summary>
        /// Started without awaiting from the setter, so the setter returns before the device write
        /// finishes.
        /// </summary>
        private async void Write()
        {
            if (await ConfigurationItem.OnChangedByUser())
            {
                await configurationHandler.WriteParameter(Box);
            }
        }
    }

    /// <summary>
    /// A set of bits, picked one switch a bit.
    /// </summary>
    public class BitMaskValueParamViewModel : ParamViewModelBase
    {
        private readonly IMessengerHub messengerHub;
        private BitMaskControl BitMask => (BitMaskControl)ConfigurationItem;

        public BitMaskValueParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, BitMaskControl bitMask, IMessengerHub messengerHub, IUserDialogs userDialogs)
            : base(configurationHandler, localizer, bitMask)
        {
            this.messengerHub = messengerHub;
        }

        public override void Clicked()
        {
            SubscriptionToken token = null;
            token = messengerHub.Subscribe<BitMaskPickedMessage>((sender, message) =>
            {
                token.Dispose();
                Apply(() => BitMask.SetValue(message.Value));
            });
            // Length is multiplied by 8, so it counts bytes. A 2-byte mask gives 16 switches for
            // bits 0 to 15, and the picker keeps no higher bits of Value.
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(BitMaskPickerViewModel), PushSettings.None, BitMaskPickerViewModel.Config.Create(localizer[BitMask.Name], BitMask.Value, BitMask.Length * 8)));
        }
    }

    /// <summary>
    /// A sound of the device's sound index, picked in the index file browser.
    /// </summary>
    public class SoundValueParamViewModel : ParamViewModelBase
    {
        private readonly IMessengerHub messengerHub;
        private SoundFileIndexControl Sound => (SoundFileIndexControl)ConfigurationItem;

        public SoundValueParamViewModel(ConfigurationHandler configurationHandler, ILocalizer localizer, SoundFileIndexControl sound, IDeviceSoundIndexService deviceSoundIndexService, IMessengerHub messengerHub)
            : base(configurationHandler, localizer, sound)
        {
            this.messengerHub = messengerHub;
        }

        public override void Clicked()
        {
            SubscriptionToken token = null;
            token = messengerHub.Subscribe<IndexFilePickedMessage>((sender, message) =>
            {
                token.Dispose();
                // The picked file is handed to the control unchanged; SetValue decides whether it
                // is accepted.
                Apply(() => Sound.SetValue(message.File));
            });
            // The browser gets only the localized title; the picked file comes back through
            // IndexFilePickedMessage.
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(IndexFileBrowserViewModel), PushSettings.None, IndexFileBrowserViewModel.Config.Create(localizer[Sound.Name])));
        }
    }
}
