/*
 * Serializes navigation requests from the messenger hub into a FIFO queue and runs them one at a
 * time against the current navigation view context. Push and pop messages are queued under a
 * single-slot semaphore. The head message's handler is started on the UI thread, and
 * isTransactionActive blocks further dispatch meanwhile. When the view layer reports the next
 * context through NavigationViewContextChanged, the destination is resumed and the source is
 * stopped or disposed as needed. The head message is then dequeued and the next one dispatched.
 * Initialize must run for any messages to arrive; Dispose removes both subscriptions.
 */
using Microsoft.Extensions.Logging;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models;
using AlvoRia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.Navigation
{
    public class NavigationManagerHelper : IDisposable, INavigationManagerHelper
    {
        IMessengerHub messengerHub;
        ILogger logger;
        SubscriptionToken pushViewModelMessageSubscriptionToken, popViewModelMessageSubscriptionToken;
        /// <summary>
        /// The head stays queued while its handler runs. It is removed only when the next view
        /// context arrives.
        /// </summary>
        Queue<MessageMeta> messageQueue;
        /// <summary>
        /// isTransactionActive is set from dispatch until the next context change or a handler
        /// failure. isViewContextActive is cleared when the context is lost, which pauses dispatch.
        /// </summary>
        bool isTransactionActive, isViewContextActive;
        INavigationViewContext navigationViewContext;
        /// <summary>
        /// Count 1 with max 1, and not reentrant. Code inside a Mutex action must not call Mutex
        /// again, which is why the private helpers lock nothing themselves.
        /// </summary>
        SemaphoreSlim mutex;
        bool disposedValue;

        public NavigationManagerHelper(IMessengerHub messengerHub, ILogger logger)
        {
            this.messengerHub = messengerHub;
            this.logger = logger;
            messageQueue = new Queue<MessageMeta>();
            mutex = new SemaphoreSlim(1, 1);
            isTransactionActive = false;
            isViewContextActive = false;
        }

        public void Initialize()
        {
            pushViewModelMessageSubscriptionToken = messengerHub.Subscribe<PushViewModelMessage>(MessengerHub_PushViewModelMessage);
            popViewModelMessageSubscriptionToken = messengerHub.Subscribe<PopViewModelMessage>(MessengerHub_PopViewModelMessage);
        }

        /// <summary>
        /// Called by the view layer when a view context becomes current. The order is fixed: resume
        /// the destination, clean up the source, finish the pending transaction, then dispatch the
        /// next message.
        /// </summary>
        public void NavigationViewContextChanged(INavigationViewContext destNavigationViewContext)
        {
            Mutex(() =>
            {
                logger.LogTrace("In lock to set navigationViewContext " + destNavigationViewContext.GetType().Name);
                var sourceViewContext = navigationViewContext;
                navigationViewContext = destNavigationViewContext;

                isViewContextActive = true;

                // Always try to resume destination view
                TryResumeViewContext(destNavigationViewContext);

                // In case of a pop intent, we need to 
                // try to stop and dispose the source 
                // view before launching navigation event
                if (!(sourceViewContext is IIntent si &&
                       destNavigationViewContext is IIntent di && si.IntentId == di.IntentId))
                {
                    // Runs unless both contexts are IIntent with the same IntentId. A null source
                    // or a non-intent source also goes through it.
                    TryStopPopAndDisposeViewContextAtPop(sourceViewContext);
                }

                // In case of a replace intent, we need to 
                // try to dispose the source view once the 
                // destination view has been successfully 
                // launched
                TryDisposeViewContextAtReplace(sourceViewContext);
                // The transaction was just closed above, so the next queued message, if any, is
                // dispatched now.
                ExecuteNavigationRequestHandler();
            }
            );
        }

        public void NavigationViewContextWasLost()
        {
            Mutex(() =>
            {
                logger.LogTrace("Lost navigationViewContext " + navigationViewContext.GetType().Name);
                // Dispatch stays paused until a new context is reported; queued messages keep
                // waiting.
                isViewContextActive = false;
            });
        }

        private void MessengerHub_PushViewModelMessage(object sender, PushViewModelMessage message)
        {
            Mutex(() =>
            {
                logger.LogTrace("Enqueued pushviewmodel message for vmtype: " + message.ViewModelType.Name);
                // Push messages carry the DisposeSource flag from their PushSettings, whereas pop
                // messages are always queued with true.
                messageQueue.Enqueue(new MessageMeta(message, message.Settings.HasFlag(PushSettings.DisposeSource)));
                // With no context yet, the message only waits in the queue and is dispatched on
                // the first NavigationViewContextChanged.
                if (navigationViewContext == null)
                    return;
                ExecuteNavigationRequestHandler();
            }
            );
        }

        private void MessengerHub_PopViewModelMessage(object sender, PopViewModelMessage message)
        {
            Mutex(() =>
            {
                logger.LogTrace("Enqueued popviewmodel message from: " + sender.GetType().Name);
                messageQueue.Enqueue(new MessageMeta(message, true));
                if (navigationViewContext == null)
                    return;
                ExecuteNavigationRequestHandler();
            });
        }

        private void TryDisposeViewContextAtReplace(INavigationViewContext sourceNavigationViewContext)
        {
            // The head message is removed only when a handler was scheduled for it. A failed handler
            // clears the flag, so that message stays queued and is retried.
            if (isTransactionActive)
            {
                // This pairs with the Peek in ExecuteNavigationRequestHandler: the message that
                // was executed is the one removed here.
                var meta = messageQueue.Dequeue();
                if (meta.DisposeSource && TryGetViewModel(sourceNavigationViewContext, out ViewModel viewModel))
                {
                    logger.LogTrace("Disposing viewmodel at replace " + viewModel.GetType().Name);
                    viewModel.Dispose();
                }
                isTransactionActive = false;
            }
        }

        private void TryResumeViewContext(INavigationViewContext destNavigationViewContext)
        {
            if (TryGetViewModel(destNavigationViewContext, out ViewModel viewModel))
            {
                logger.LogTrace("Resuming viewmodel " + viewModel.GetType().Name);
                viewModel.Resume();
            }
        }

        private void TryStopPopAndDisposeViewContextAtPop(INavigationViewContext sourceNavigationViewContext)
        {
            // A push stops the current view model before navigating, so a pushed-over source is
            // already stopped and skipped here. For example, a pop leaves the source running, so
            // it is stopped, popped and disposed.
            if (TryGetViewModel(sourceNavigationViewContext, out ViewModel viewModel) && !viewModel.IsStopped)
            {
                logger.LogTrace("Stopping and disposing view at pop " + viewModel.GetType().Name);
                viewModel.Stop();
                viewModel.Pop();
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// True only for a context that implements IDataContext and holds a ViewModel as
        /// DataContext; a null context yields false.
        /// </summary>
        private bool TryGetViewModel(INavigationViewContext navigationViewContext, out ViewModel viewModel)
        {
            if (navigationViewContext is IDataContext dataContext &&
                dataContext.DataContext is ViewModel vm)
            {
                viewModel = vm;
                return true;
            }
            else
            {
                viewModel = null;
                return false;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name for the trace lines. The finally block
        /// releases the semaphore even when the action throws.
        /// </summary>
        private void Mutex(Action action, [CallerMemberName] string callingMethodName = null)
        {
            logger.LogTrace("Pending lock " + callingMethodName);
            mutex.Wait();
            try
            {
                logger.LogTrace("Working " + callingMethodName);
                action();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                logger.LogTrace("Finally " + callingMethodName);
                mutex.Release();
            }
        }

        private void ExecuteNavigationRequestHandler()
        {
            // All four guards must pass: an active context, a non-null context, a queued message
            // and no transaction in flight.
            if (!isViewContextActive)
                return;
            if (navigationViewContext == null)
                return;
            if (messageQueue.Count == 0)
                return;
            if (isTransactionActive)
                return;

            // Peek, not Dequeue: the message is removed later, when the resulting view context
            // arrives.
            var meta = messageQueue.Peek();
            // The captured context keeps this handler bound to the context that was current at
            // dispatch, even if the field changes first.
            var viewContextBuf = navigationViewContext;
            isTransactionActive = true;
            // Task.Run returns at once, so the caller's Mutex action ends and the semaphore is
            // released without waiting for the handler. Callbacks that then reach
            // NavigationViewContextChanged can take the lock.
            Task.Run(() =>
            {
                viewContextBuf.RunOnUiThread(() =>
                    {
                        var message = meta.Message;

                        if (message is PushViewModelMessage && TryGetViewModel(viewContextBuf, out ViewModel viewModel))
                        {
                            viewModel.Stop();
                        }

                        logger.LogTrace("Executing navigation message " + message.GetType().Name + " in context " + viewContextBuf.GetType().Name);
                        var navReqHandler = viewContextBuf.GetNavigationRequestHandler(message);
                        try
                        {
                            navReqHandler.Execute();
                        }
                        catch (Exception ex)
                        {
                            // Clearing the flag leaves the head queued. It is retried only when
                            // another message arrives or a context change triggers dispatch.
                            isTransactionActive = false;
                            logger.LogError(ex, "Failed to execute navigation request");
                        }
                    }
                );
            }
            );
        }

        public Dictionary<string, object> NavigationData { get; set; }

        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    pushViewModelMessageSubscriptionToken.Dispose();
                    popViewModelMessageSubscriptionToken.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Pairs a queued push or pop message with whether the source view model is disposed once
        /// the navigation completes.
        /// </summary>
        private class MessageMeta
        {
            public bool DisposeSource;
            public object Message;

            public MessageMeta(object message, bool disposeSource)
            {
                DisposeSource = disposeSource;
                Message = message;
            }
        }

        private enum NavigationIntent
        {
            None = 0,
            Push,
            Pop,
        }
    }
}
