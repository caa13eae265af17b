using System.Collections.Generic;
using System.Linq;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;

namespace AlvoRia.ViewModels.BitMaskPicker
{
    /// <summary>
    /// Edits a number bit by bit, one switch per bit. The result is published as a
    /// BitMaskPickedMessage only when the user confirms.
    /// </summary>
    public class BitMaskPickerViewModel : ViewModel<BitMaskPickerViewModel.Config>
    {
        public class Config : SerializableArg
        {
            public string Name { get; set; }
            public ulong Value { get; set; }
            public int BitCount { get; set; }

            public static Config Create(string name, ulong value, int bitCount)
            {
                return new Config { Name = name, Value = value, BitCount = bitCount };
            }
        }

        private readonly IMessengerHub messengerHub;
        private readonly ILocalizer localizer;

        public List<BitMaskItemViewModel> Items { get; private set; } = new List<BitMaskItemViewModel>();

        /// <summary>
        /// Bit n of the value is set when the n-th switch is on.
        /// </summary>
        public ulong Value => Items.Where(item => item.Value).Aggregate(0UL, (value, item) => value | 1UL << item.Bit);

        public BitMaskPickerViewModel(IMessengerHub messengerHub, ILocalizer localizer)
        {
            this.messengerHub = messengerHub;
            this.localizer = localizer;
        }

        protected override void OnConfigure(Config config)
        {
            // Name is a localization key, as for the colour picker.
            Title = localizer[config.Name];
            Items = Enumerable.Range(0, config.BitCount)
                .Select(bit => new BitMaskItemViewModel(bit, (config.Value >> bit & 1UL) == 1UL))
                .ToList();
        }

        public void OnPositiveButtonClicked()
        {
            messengerHub.PublishAsync(this, new BitMaskPickedMessage(Value));
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }

        public void OnNegativeButtonClicked()
        {
            messengerHub.PublishAsync(this, new PopViewModelMessage());
        }
    }
}
