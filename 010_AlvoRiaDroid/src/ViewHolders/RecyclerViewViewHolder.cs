using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace AlvoRia.Droid.ViewHolders
{
    /// <summary>
    /// A row that an adapter binds to one item, whatever the item's type.
    /// </summary>
    public abstract class RecyclerViewViewHolder : RecyclerView.ViewHolder
    {
        protected RecyclerViewViewHolder(View itemView) : base(itemView)
        {
        }

        public abstract void BindViewModel(object viewModel);
    }

    /// <summary>
    /// A row showing a view model of type T: binding sets ViewModel and calls Bind, which copies
    /// the view model's values into the row's views.
    /// </summary>
    public abstract class RecyclerViewViewHolder<T> : RecyclerViewViewHolder
    {
        public T ViewModel { get; private set; }

        protected RecyclerViewViewHolder(View itemView) : base(itemView)
        {
        }

        public override void BindViewModel(object viewModel)
        {
            ViewModel = (T)viewModel;
            Bind();
        }

        protected abstract void Bind();
    }
}
