// Stand-in for Xamarin.Essentials.Implementation.MainThreadImplementation (Xamarin.Essentials.Interfaces
// package). The "main thread" is whatever loop the host installs through Dispatcher; with none set,
// everything runs inline on the calling thread, which then counts as the main thread.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class MainThreadImplementation : IMainThread
    {
        /// <summary>
        /// Posts an action to the host's UI loop (the Android host runner sets it). Null: run inline.
        /// </summary>
        public static Action<Action> Dispatcher { get; set; }

        /// <summary>
        /// Tells whether the calling thread is the host's UI thread. Null while a Dispatcher is set:
        /// never the main thread, so every call is posted.
        /// </summary>
        public static Func<bool> IsMainThreadCheck { get; set; }

        public bool IsMainThread => Dispatcher == null || (IsMainThreadCheck?.Invoke() ?? false);

        public void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Dispatcher(action);
            }
        }

        public Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }

            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatcher(async () =>
            {
                try
                {
                    await funcTask();
                    completion.TrySetResult(null);
                }
                catch (OperationCanceledException)
                {
                    completion.TrySetCanceled();
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                }
            });
            return completion.Task;
        }
    }
}
