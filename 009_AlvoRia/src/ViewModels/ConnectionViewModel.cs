/*
 * Runs the device connection screen: OnPrepare subscribes to the connection service's feedback
 * events and to the BLE-disconnect message, then starts TryConnect. Connect runs a fixed sequence:
 * system feature check, connect, login, device initialization and company fetch, then publishes a
 * push of DeviceFeaturesViewModel. A failed feature check pushes SanityCheckViewModel instead.
 * When the device wants a password, Connect waits on a semaphore that OnLoginButtonClicked
 * releases and retries login after each release. One cancellation token source is shared by these
 * steps and is cancelled by a BLE disconnect or by popping while Intent is Disconnecting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValviMex.Localization;
using ValviMex.Logging.AppCenter;
using ValviMex.MessengerHub;
using Microsoft.Extensions.Logging;
using AlvoRia.Messages;
using AlvoRia.Services;
using AlvoRia.Services.App;
using AlvoRia.Services.Companies;
using AlvoRia.Services.DeviceConnection;
using AlvoRia.Services.ModeHandler;

namespace AlvoRia.ViewModels
{
	public class ConnectionViewModel : ViewModel
	{
		/// <summary>
		/// Decides what popping this view does: Disconnecting cancels the running sequence and
		/// leaves the product scope, while Proceeding leaves both in place.
		/// </summary>
		public enum IntentType
		{
			Proceeding,
			Disconnecting
		}

		private string text1;
		public string Text1
		{
			get { return text1; }
			set { SetProperty(ref this.text1, value); }
		}

		private string text2;
		public string Text2
		{
			get { return text2; }
			set { SetProperty(ref this.text2, value); }
		}

		private bool pendingLogin;
		public bool PendingLogin
		{
			get { return pendingLogin; }
			set { SetProperty(ref this.pendingLogin, value); }
		}

		private string password;
		public string Password
		{
			get { return password; }
			set { SetProperty(ref this.password, value); }
		}

		private bool isError;
		public bool IsError
		{
			get { return isError; }
			set { SetProperty(ref this.isError, value); }
		}

		private bool isLoading;
		public bool IsLoading
		{
			get { return isLoading; }
			set { SetProperty(ref this.isLoading, value); }
		}

		public string EnterButtonText
		{
			get { return localizer["ENTER"]; }
		}

		private DisconnectedTypes disconnected;
		public DisconnectedTypes Disconnected
		{
			get { return disconnected; }
			set { SetProperty(ref this.disconnected, value); }
		}

		/// <summary>
		/// A plain property with no change notification. Connect acts only when this is
		/// NotConnected and moves it to Connecting, then to Connected, or back to NotConnected if
		/// the connect call fails.
		/// </summary>
		public ViewModels.DeviceConnection.DeviceConnectionStatusType ConnectionStatus { get; set; }

		private bool isDisconnectEnabled;
		public bool IsDisconnectEnabled
		{
			get { return isDisconnectEnabled; }
			set { SetProperty(ref this.isDisconnectEnabled, value); }
		}

		public IntentType Intent { get; set; }

		private readonly ILoginModeService modeHandler;
		private readonly IDeviceConnectionService deviceConnectionService;
		private readonly ILocalizer localizer;
		private readonly IMessengerHub messengerHub;
		private readonly IApp app;
		private readonly ILogger logger;
		private readonly ISystemFeatureMonitorService systemFeatureMonitor;
		private readonly ICompaniesService companiesService;
		private CancellationTokenSource cancellationTokenSource;
		private SubscriptionToken bleDisconnectedMessageSubscriptionToken;
		/// <summary>
		/// Starts with a count of zero, so the first WaitAsync in Connect blocks until
		/// OnLoginButtonClicked releases it; each click lets one login retry run.
		/// </summary>
		private SemaphoreSlim semaphore;

		public ConnectionViewModel(
			ILoginModeService modeHandler,
			IDeviceConnectionService deviceConnectionService,
			ISystemFeatureMonitorService systemFeatureMonitor, 
			ILocalizer localizer,
			IMessengerHub messengerHub,
			IApp app,
			ILogger logger,
			ICompaniesService companiesService)
		{
			this.modeHandler = modeHandler;
			this.deviceConnectionService = deviceConnectionService;
			this.systemFeatureMonitor = systemFeatureMonitor;
			this.localizer = localizer;
			this.messengerHub = messengerHub;
			this.logger = logger;
			this.app = app;
			this.companiesService = companiesService;
			this.cancellationTokenSource = new CancellationTokenSource();
			this.disconnected = DisconnectedTypes.None;
			this.semaphore = new SemaphoreSlim(0);
		}

		protected override void OnPrepare()
		{
			Title = localizer["CONNECTING"];

			deviceConnectionService.Feedback += DeviceConnectionService_Feedback;
			deviceConnectionService.ErrorFeedback += DeviceConnectionService_ErrorFeedback;

			bleDisconnectedMessageSubscriptionToken = messengerHub.Subscribe<BleDisconnectedMessage>(DeviceConnectionService_BleDisconnected);

			TryConnect();
		}

		/// <summary>
		/// Teardown happens only while Intent is Disconnecting; after a successful sequence Intent
		/// is Proceeding until ResetConnectionState switches it back.
		/// </summary>
		protected override void OnPop()
		{
			base.OnPop();

			if (Intent == IntentType.Disconnecting)
			{
				cancellationTokenSource.Cancel();
				app.IocManager.LeaveProductScope();
			}
		}

		/// <summary>
		/// Detaches from the service events and the hub so they stop calling into this instance,
		/// then disposes the semaphore and token source.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			messengerHub.Unsubscribe<BleDisconnectedMessage>(bleDisconnectedMessageSubscriptionToken);

			deviceConnectionService.Feedback -= DeviceConnectionService_Feedback;
			deviceConnectionService.ErrorFeedback -= DeviceConnectionService_ErrorFeedback;

			semaphore.Dispose();
			cancellationTokenSource.Dispose();
		}

		/// <summary>
		/// Cancelling aborts whichever step of Connect is awaiting, including the wait for the
		/// login button.
		/// </summary>
		private void DeviceConnectionService_BleDisconnected(object sender, BleDisconnectedMessage e)
		{
			cancellationTokenSource.Cancel();
		}

		private void DeviceConnectionService_ErrorFeedback(object sender, string e)
		{
			IsError = true;
			Text1 = localizer["ERROR"];
			Text2 = localizer[e];
		}

		private void DeviceConnectionService_Feedback(object sender, string e)
		{
			IsError = false;
			Text1 = localizer["CONNECTING"];
			Text2 = localizer[e];
		}

		/// <summary>
		/// Because this is async void, every exception from Connect, cancellation included, must be
		/// handled here; it is shown as FAILED_TO_ENTER_DEVICE, with the exception message used as
		/// the localization key. The old token source is replaced first so an earlier cancellation
		/// cannot abort this attempt.
		/// </summary>
		private async void TryConnect()
		{
			cancellationTokenSource.Dispose();
			cancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = cancellationTokenSource.Token;

			try
			{
				IsDisconnectEnabled = true;
				await Connect(cancellationToken);
			}
			catch (Exception e)
			{
				IsDisconnectEnabled = true;
				logger.LogError(e);

				IsError = true;
				PendingLogin = false;
				Text1 = localizer["FAILED_TO_ENTER_DEVICE"];
				Text2 = localizer[e.Message];
			}
		}

		private async Task Connect(CancellationToken cancellationToken)
		{
			// Any status other than NotConnected makes this call do nothing, so a connection that
			// is already running or finished is not started twice.
			if (ConnectionStatus == ViewModels.DeviceConnection.DeviceConnectionStatusType.NotConnected)
			{
				// Set before any await, so popping the view mid-sequence cancels it and leaves the
				// product scope.
				Intent = IntentType.Disconnecting;

				ConnectionStatus = ViewModels.DeviceConnection.DeviceConnectionStatusType.Connecting;

				if (!await systemFeatureMonitor.CheckAllFeatures(cancellationToken))
				{
					messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(SanityCheckViewModel), PushSettings.None));
					return;
				}

				if (!await deviceConnectionService.ConnectAsync(cancellationToken))
				{
					// Resetting the status lets a later Connect call try again.
					ConnectionStatus = ViewModels.DeviceConnection.DeviceConnectionStatusType.NotConnected;
					Disconnected = DisconnectedTypes.Controlled;
					return;
				}
				ConnectionStatus = ViewModels.DeviceConnection.DeviceConnectionStatusType.Connected;

				// The first attempt passes false, so PasswordRequired only shows the prompt. Each
				// loop pass then waits for a click and retries with true, so a wrong password
				// shows INVALID_PASSWORD. For example: prompt, a wrong password and click, login
				// fails and waits again, then the right password and click returns Ok and the loop
				// exits. Cancellation ends the wait by throwing.
				if (!await Login(false, cancellationToken))
					do
						await semaphore.WaitAsync(cancellationToken);
					while (!await Login(true, cancellationToken));

				await deviceConnectionService.InitializeDeviceAsync(cancellationToken);

				IsDisconnectEnabled = false;

				// Checked after initialization so that a cancellation arriving during the last
				// awaited step still stops the sequence before navigation.
				if (cancellationToken.IsCancellationRequested)
					throw new OperationCanceledException(cancellationToken);

				// A failed company fetch is only logged; navigation to the features view still
				// happens.
				try 
				{
					// Login successful -> Fetch company information
					logger.LogInformation("companiesService.FetchCompanies");
					await companiesService.FetchCompanies(cancellationToken);
					logger.LogInformation("Successful companiesService.FetchCompanies");
				}
				catch (Exception e)
				{
					logger.LogError(e, "Failed companiesService.FetchCompanies");
				}

				// Set before the push so that popping this view afterwards keeps the connection.
				Intent = IntentType.Proceeding;

				messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(DeviceFeaturesViewModel), PushSettings.None));
			}
		}

		public void OnLoginButtonClicked()
		{
			semaphore.Release();
		}

		/// <summary>
		/// Has an effect only when Intent is Proceeding; it re-enables disconnect so that the next
		/// pop tears the connection down again.
		/// </summary>
		public void ResetConnectionState()
		{
			if (Intent == IntentType.Proceeding)
			{
				logger.LogTrace("Reset connection state");
				IsDisconnectEnabled = true;
				Intent = IntentType.Disconnecting;
			}
		}

		/// <summary>
		/// Returns true only for LoginResult.Ok. SystemBusy, NotReady and LoginDisabled throw their
		/// text keys, which the catch below logs and shows localized; cancellation only clears
		/// IsLoading and returns false. Password is read once at the start.
		/// </summary>
		private async Task<bool> Login(bool produceFail, CancellationToken cancellationToken)
		{
			var password = Password;
			var loggedIn = false;

			try
			{
				IsLoading = true;
				var loginResult = await modeHandler.EnterLoginMode(password, cancellationToken);
				IsLoading = false;

				switch (loginResult)
				{
					case LoginResult.SystemBusy:
						throw new Exception("SYSTEM_BUSY_TEXT");
					case LoginResult.PasswordRequired:
						if (produceFail)
						{
							IsError = true;
							Text1 = localizer["FAILED_TO_LOGIN"];
							Text2 = localizer["INVALID_PASSWORD"];
						}
						else
						{
							PendingLogin = true;
							Text1 = localizer["PASSWORD_REQUIRED_TITLE"];
							Text2 = "";
						}
						break;
					case LoginResult.Ok:
						loggedIn = true;
						break;
					case LoginResult.NotReady:
						throw new Exception("NOT_READY_TEXT");
					case LoginResult.LoginDisabled:
						throw new Exception("LOGIN_DISABLED_TEXT");
				}
			}
			catch (OperationCanceledException)
			{
				IsLoading = false;
			}
			catch (Exception e)
			{
				logger.LogError(e);

				IsLoading = false;
				IsError = true;
				PendingLogin = false;
				Text1 = localizer["FAILED_TO_LOGIN"];
				Text2 = localizer[e.Message];
			}

			return loggedIn;
		}
	}
}
