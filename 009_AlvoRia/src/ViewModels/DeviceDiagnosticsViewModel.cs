/*
 * Mirrors the diagnostics handler's items as a list of item view models and relays each change
 * through its own events. OnPrepare subscribes to the handler and starts it, and OnPop stops it. A
 * full update rebuilds the list and disposes the old item view models, while add and delete patch
 * the list by index. A property change on any item raises ItemUpdated with that item's index in
 * Items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using Microsoft.Extensions.Logging;
using AlvoRia.Messages;
using AlvoRia.Services.DeviceDiagnostics;
using AlvoRia.ViewModels.DeviceDiagnostics;
using AlvoRia.ViewModels.DeviceDiagnostics.Items;
using AlvoRia.Services.DeviceDiagnostics.Items;

namespace AlvoRia.ViewModels
{
	[ViewModelPresentation(
		PrimaryTextKey = "DIAGNOSTICS",
		SubTextKey = "DIAGNOSTICS_DESCRIPTION",
		Image = "ic_feature_diagnostics"
	)]
	public class DeviceDiagnosticsViewModel : ViewModel
	{
		/// <summary>
		/// A public field that is replaced with a new list on every full update, so a reference
		/// kept from before an update points at the old, disposed items.
		/// </summary>
		public List<IDiagnosticsItemViewModel> Items;

		private readonly IMessengerHub messengerHub;
		private readonly IDeviceDiagnosticsHandler deviceDiagnostics;
		private readonly ILocalizer localizer;
		private readonly ILogger logger;

		public event EventHandler<int> ItemUpdated;
		public event EventHandler<int> ItemDeleted;
		public event EventHandler<int> ItemAdded;
		public event EventHandler ItemsUpdated;
		public event EventHandler PrepareClearAll;

		public DeviceDiagnosticsViewModel(
			IMessengerHub messengerHub,
			IDeviceDiagnosticsHandler deviceDiagnostics, 
			ILocalizer localizer,
			ILogger logger)
		{
			this.messengerHub = messengerHub;
			this.deviceDiagnostics = deviceDiagnostics;
			this.localizer = localizer;
			this.logger = logger;
			Items = new List<IDiagnosticsItemViewModel>();
		}

		protected override async void OnPrepare()
		{
			Title = localizer["DIAGNOSTICS"];

			deviceDiagnostics.ItemAdded += DeviceDiagnostics_ItemAdded;
			deviceDiagnostics.ItemDeleted += DeviceDiagnostics_ItemDeleted;
			deviceDiagnostics.ItemsUpdated += DeviceDiagnostics_ItemsUpdated;
			deviceDiagnostics.PrepareClearAll += DeviceDiagnostics_PrepareClearAll;

			try
			{
				// Failures other than cancellation are logged, not rethrown.
				await deviceDiagnostics.StartAsync(CancellationToken.None);
			}
			catch (TaskCanceledException)
			{
				return;
			}
			catch (Exception e)
			{
				logger.LogError(e);
			}
		}

		/// <summary>
		/// Picks the item view model by the runtime type of the model item; only the text and
		/// network kinds are built without the localizer. An unrecognized type throws
		/// NotImplementedException, which escapes from whichever handler event called this.
		/// </summary>
		private IDiagnosticsItemViewModel CreateDiagnosticsItemViewModel(IDeviceDiagnosticsItem deviceDiagnosticsItem)
		{
			switch (deviceDiagnosticsItem)
			{
				case HeaderItem h:
					return new DiagnosticsHeaderViewModel(h, localizer);
				case OutputItem o:
					return new DiagnosticsSwitchViewModel(o, localizer);
				case ActionItem a:
					return new DiagnosticsActionViewModel(a, localizer);
				case InputItem i:
					return new DiagnosticsBoolIndicatorViewModel(i, localizer);
				case SubgroupItem s:
					return new DiagnosticsSubgroupViewModel(s, localizer);
				case TextItem t:
					return new DiagnosticsTextIndicatorViewModel(t);
				case NetworkItem n:
					return new DiagnosticsNetworkViewModel(n);
			}

			throw new NotImplementedException();
		}

		private void SetPropertyChangedEventHandlers()
		{
			foreach (var item in Items)
			{
				if (item is INotifyPropertyChanged propertyChanged)
					propertyChanged.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
			}
		}

		/// <summary>
		/// The index comes from IndexOf on the current Items, so a sender that is no longer in the
		/// list gives -1, and the event is still raised.
		/// </summary>
		private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is IDiagnosticsItemViewModel item)
				ItemUpdated?.Invoke(this, Items.IndexOf(item));
		}

		private void DeviceDiagnostics_PrepareClearAll(object sender, EventArgs e)
		{
			PrepareClearAll?.Invoke(this, EventArgs.Empty);
		}

		private void DeviceDiagnostics_ItemsUpdated(object sender, EventArgs e)
		{
			// New view models are built before the old ones are disposed, so an exception from
			// CreateDiagnosticsItemViewModel leaves Items unchanged.
			var logItems = deviceDiagnostics.Items
				.Select(modelItem => CreateDiagnosticsItemViewModel(modelItem)).ToList();

			// Make sure any properties changed event handler associated with the
			// current items get destroyed.
			if (Items.Count > 0)
			{
				Items.ForEach(item =>
				{
					if (item is IDisposable disposable)
						disposable.Dispose();
				});
			}

			Items = logItems;

			SetPropertyChangedEventHandlers();

			ItemsUpdated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The index refers to a position in Items; that entry is disposed before it is removed,
		/// and the event passes on the handler's sender.
		/// </summary>
		private void DeviceDiagnostics_ItemDeleted(object sender, int e)
		{
			if (Items[e] is IDisposable disposable)
				disposable.Dispose();

			Items.RemoveAt(e);
			ItemDeleted?.Invoke(sender, e);
		}

		/// <summary>
		/// A view model is appended only when the sender is itself a diagnostics item, but
		/// ItemAdded is raised with the given index either way.
		/// </summary>
		private void DeviceDiagnostics_ItemAdded(object sender, int e)
		{
			if (sender is IDeviceDiagnosticsItem item)
			{
				var itemViewModel = CreateDiagnosticsItemViewModel(item);
				Items.Add(itemViewModel);

				if (itemViewModel is INotifyPropertyChanged notifyPropertyChanged)
					notifyPropertyChanged.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
			}

			ItemAdded?.Invoke(sender, e);
		}

		/// <summary>
		/// Returns whatever the handler's Pop returns.
		/// </summary>
		public bool IsVoiceStationsNotShowing()
		{
			return deviceDiagnostics.Pop();
		}

		public void OnBackClicked()
		{
			messengerHub.PublishAsync(this, new PopViewModelMessage());
		}

		/// <summary>
		/// Stops the handler when the view is popped; cancellation ends quietly and any other
		/// failure is logged.
		/// </summary>
		protected override async void OnPop()
		{
			base.OnPop();

			try
			{
				await deviceDiagnostics.StopAsync(CancellationToken.None);
			}
			catch (TaskCanceledException)
			{
				return;
			}
			catch (Exception e)
			{
				logger.LogError(e);
			}
		}

		/// <summary>
		/// Detaches the four handler events so the handler no longer calls into this view model
		/// after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			deviceDiagnostics.ItemDeleted -= DeviceDiagnostics_ItemDeleted;
			deviceDiagnostics.ItemAdded -= DeviceDiagnostics_ItemAdded;
			deviceDiagnostics.ItemsUpdated -= DeviceDiagnostics_ItemsUpdated;
			deviceDiagnostics.PrepareClearAll -= DeviceDiagnostics_PrepareClearAll;
		}
	}
}
