/*
 * Shows one alarm type by name, and a tap on the row asks the item to simulate that alarm.
 */
using Android.Views;
using Android.Widget;
using AlvoRia.Droid.ViewHolders.Extensions;
using AlvoRia.ViewModels.DeviceAlarmSimulation;

namespace AlvoRia.Droid.ViewHolders
{
    public class SimulateAlarmItemViewHolder : RecyclerViewViewHolder<AlarmTypeViewModel>
    {
        public const int LayoutResourceId = Resource.Layout.SimulateAlarmItemView;
        public TextView Name { get; private set; }
 
        public SimulateAlarmItemViewHolder(ViewGroup parent) 
            : base(parent.InflateView(LayoutResourceId))
        {
            Name = ItemView.FindViewById<TextView>(Resource.Id.ProductName);
            ItemView.Click += (sender, e) =>
            {
                // Passes the row's position as read at tap time. Nothing happens if no item is
                // bound.
                ViewModel?.SimulateAlarmButtonClicked(AdapterPosition);
            };
        }
        
        protected override void Bind()
        {
            Name.Text = ViewModel.Name;
        }
    }
}
