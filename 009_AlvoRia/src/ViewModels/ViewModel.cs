using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// Base of the view models: property-changed notification and the life of a view model as the
    /// navigation drives it (prepare, resume, stop, pop, dispose).
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsStopped { get; private set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The screen's title, where the view model sets one.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Whether the view shows the bar of the way to the current group.
        /// </summary>
        public virtual bool IsNavigationBarVisible => false;

        public void Prepare()
        {
            OnPrepare();
        }

        public void Resume()
        {
            IsStopped = false;
            OnResume();
        }

        public void Stop()
        {
            IsStopped = true;
            OnStopping();
        }

        public void Pop()
        {
            OnPop();
        }

        protected virtual void OnPrepare()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnStopping()
        {
        }

        protected virtual void OnPop()
        {
        }

        /// <summary>
        /// Sets the field and notifies when the value changed; returns whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            Dispose(true);
        }
    }

    /// <summary>
    /// A view model that takes a config, handed over as JSON (as an intent carries it).
    /// </summary>
    public abstract class ViewModel<TConfig> : ViewModel, IConfigurableViewModel where TConfig : SerializableArg
    {
        public void Configure(string serializedConfig)
        {
            OnConfigure(JsonConvert.DeserializeObject<TConfig>(serializedConfig));
        }

        protected abstract void OnConfigure(TConfig config);
    }

    public abstract class SerializableArg
    {
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, GetType(), null);
        }
    }

    /// <summary>
    /// A view that shows a view model.
    /// </summary>
    public interface IDataContext
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// A view that shows a view model of type TViewModel; the navigation finds the view of a view
    /// model type by it.
    /// </summary>
    public interface IViewModelView<TViewModel> where TViewModel : ViewModel
    {
    }

    /// <summary>
    /// A view context opened by an intent; views of the same intent share its id.
    /// </summary>
    public interface IIntent
    {
        string IntentId { get; }
    }

    /// <summary>
    /// The texts and image that present a view model in a menu of features.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewModelPresentationAttribute : Attribute
    {
        public string PrimaryTextKey { get; set; }
        public string SubTextKey { get; set; }
        public string Image { get; set; }
    }
}
