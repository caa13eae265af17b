/*
 * Measures serial link throughput by sending command 0xFE with a PackageSize-byte payload over and
 * over until stopped, updating time, count, rate and error properties on each send.
 * OnStartButtonClick checks the size and starts TestingTask on the thread pool. OnStopButtonClick
 * cancels it and then waits on a semaphore that TestingTask releases once its loop has ended. The
 * token source is created anew on each run and shared between the loop and the stop and dispose
 * paths.
 */
using Acr.UserDialogs;
using AlvoRia.ComInterfaces;
using AlvoRia.Services.UserDialogs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.ViewModels
{
	public class SpeedTestViewModel : ViewModel
	{
		const int MinPackageSize = 1;
		const int MaxPackageSize = 250;

		private bool isRunning;
		public bool IsRunning
		{
			get => isRunning;
			set => SetProperty(ref isRunning, value);
		}

		private int packageSize;
		public int PackageSize
		{
			get => packageSize;
			set => SetProperty(ref packageSize, value);
		}

		private int timeActive;
		public int TimeActive
		{
			get => timeActive;
			set => SetProperty(ref timeActive, value);
		}

		private int bytesSent;
		public int BytesSent
		{
			get => bytesSent;
			set => SetProperty(ref bytesSent, value);
		}

		private int packagesSent;
		public int PackagesSent
		{
			get => packagesSent;
			set => SetProperty(ref packagesSent, value);
		}

		private int packagesPerSecond;
		public int PackagesPerSecond
        {
			get => packagesPerSecond;
			set => SetProperty(ref packagesPerSecond, value);
		}

		private int bytesPerSecond;
		public int BytesPerSecond
		{
			get => bytesPerSecond;
			set => SetProperty(ref bytesPerSecond, value);
		}

		private int errors;
		public int Errors
        {
			get => errors;
			set => SetProperty(ref errors, value);
		}

		private Random random;

		private IComIf comIf;
		private IUserDialogs userDialogs;
		private SemaphoreSlim semaphoneSlim;
		private CancellationTokenSource cts;

		public SpeedTestViewModel(IComIf comIf, IUserDialogs userDialogs)
		{
			this.comIf = comIf;
			this.userDialogs = userDialogs;
			// Starts at zero, so a wait only finishes after TestingTask releases it at the end of
			// a run.
			this.semaphoneSlim = new SemaphoreSlim(0);
			random = new Random();
			Title = "Speed test";
			PackageSize = 10;
		}

        protected override void OnPrepare()
        {
			Reset();
        }

        private void Reset()
		{
			TimeActive = 0;
			BytesSent = 0;
			PackagesSent = 0;
			PackagesPerSecond = 0;
			BytesPerSecond = 0;
			Errors = 0;
		}

		public void OnStartButtonClick()
        {
			// Reads the field directly; IsRunning is set inside TestingTask, so a second click
			// before that line runs is not rejected here.
			if (isRunning)
				return;

			// The valid range is 1 to 250, which also keeps every payload value i within one byte.
			if (PackageSize < MinPackageSize || PackageSize > MaxPackageSize)
            {
				userDialogs.ErrorToast($"Package size ({PackageSize}) outside of range: {MinPackageSize}-{MaxPackageSize}");
				return;
			}

			Reset();
#pragma warning disable
			Task.Run(TestingTask);
#pragma warning restore
		}

        public async void OnStopButtonClick()
        {
			if (!IsRunning)
				return;

			cts.Cancel();
			// Returns only once the loop has ended and released the semaphore.
			await semaphoneSlim.WaitAsync();
		}

		private async void TestingTask()
        {
            using (cts = new CancellationTokenSource())
            {
				IsRunning = true;
				var startingTime = DateTime.Now;

				// A phony interface cancels at once, so the loop never runs and all counters stay
				// at zero.
				if (comIf.IsPhony)
					cts.Cancel();

				while(!cts.IsCancellationRequested)
                {
					var elapsedTime = DateTime.Now - startingTime;
					TimeActive = (int)elapsedTime.TotalSeconds;
					PackagesSent++;
					// Each package counts three bytes more than its payload. With PackageSize 10,
					// 100 packages give 1300 bytes, which over 2 seconds is 650 BytesPerSecond.
					BytesSent += PackageSize + 3;
					PackagesPerSecond = (int)(PackagesSent / elapsedTime.TotalSeconds);
					BytesPerSecond = (int)(BytesSent / elapsedTime.TotalSeconds);

					var data = new byte[PackageSize];
					for(int i = 0; i < PackageSize; i++)
                    {
						data[i] = (byte)i;
                    }

					// The payload is 0, 1, 2 and so on up to PackageSize - 1.
					var command = new ComInterfaces.SerialDataCommand(0xFE, data);
					
					try
                    {
						// Sends are not tied to the stop token, so a send in progress finishes
						// before the loop sees the cancellation.
						await comIf.Send(command, CancellationToken.None);
					}
					catch
                    {
						// A failed send is only counted; the loop carries on and the package still
						// counts in the totals above.
						Errors++;
                    }
				}
            }

			semaphoneSlim.Release();
			IsRunning = false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Stops a running loop; the semaphore is disposed only when no loop will still release it.
			if (IsRunning)
				cts.Cancel();
			else
				semaphoneSlim.Dispose();
		}
	}
}
