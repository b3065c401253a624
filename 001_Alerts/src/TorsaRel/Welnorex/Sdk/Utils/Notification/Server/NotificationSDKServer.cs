/*
 * Accepts push notifications for Android and iOS devices, validates them, and sends each on a
 * background task, reporting outcomes through success and error events. SendNotification parses
 * the identifier and checks the notification. It then asks the matching platform sender for a
 * deferred send and wraps it so that a shared semaphore caps how many sends run at once. Each
 * wrapped send is queued, and a loop started by the constructor sweeps finished tasks off the
 * front of that queue. Termination sets a shared flag that blocks new sends, waits for the queued
 * sends, then cancels and joins the loop; Dispose does this if termination has not happened yet.
 */
using Alerts;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Constants;
using TorsaRel.Welnorex.Sdk.Utils.Notification.Server.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TorsaRel.Welnorex.Sdk.Utils.Notification.Server
{
    /// <summary>
    /// Each instance runs a background sweep loop from construction onward, and that loop only
    /// stops through AwaitSendTerminationAndFinish or Dispose.
    /// </summary>
    public class NotificationSDKServer : INotificationSDKServer, IDisposable
    {
        #region Public variables

        /// <summary>
        /// The SDK's current version of the SDK
        /// </summary>
        public const string VERSION = "4.38.0";

        /// <summary>
        /// The maximum payload length of an (Android) notification
        /// </summary>
        public const int MAX_PAYLOAD_LENGTH_ANDROID = 4096;

        /// <summary>
        /// The maximum payload length of an (iOS) notification
        /// </summary>
        public const int MAX_PAYLOAD_LENGTH_IOS = 2048;

        #endregion

        #region Private variables

        /// <summary>
        /// Delegate for sending notifications errors
        /// </summary>
        private SendNotificationErrorDelegate sendNotificationError;

        /// <summary>
        /// Delegate for sending notifications successes
        /// </summary>
        private SendNotificationSuccessDelegate sendNotificationSuccess;

        /// <summary>
        /// The concurrent threads limiter
        /// </summary>
        private readonly SemaphoreSlim threadSemaphore;

        /// <summary>
        /// Sender for iOS notifications
        /// </summary>
        private readonly ApnsSender notificationSenderIOSHttp2;

        /// <summary>
        /// Sender for Android notifications
        /// </summary>
        private readonly FirebaseSender notificationSenderAndroid;

        /// <summary>
        /// The task watching the sending queue.
        /// </summary>
        private readonly Task sending;

        /// <summary>
        /// Queue containing all tasks sending iOS &amp; Android notifications
        /// </summary>
        private readonly ConcurrentQueue<Task> sendingQueue = new ConcurrentQueue<Task>();

        /// <summary>
        /// The token source for cancelling task
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Indication if the SDK is terminated (object disposed)
        /// </summary>
        private bool terminated = false;

        #endregion

        #region Public constructors

        /// <summary>
        /// The SDK's standard constructor.
        /// </summary>
        /// <param name="credentials">The authentication credentials used to authenticate the SDK against iOS</param>
        public NotificationSDKServer(NotificationSDKServerCredentials credentials) : this(credentials, new NotificationSDKServerSettings())
        {

        }

        /// <summary>
        /// Sparse constructor
        /// </summary>
        /// <param name="credentials">credentials</param>
        /// <param name="settings">settings</param>
        public NotificationSDKServer(NotificationSDKServerCredentials credentials, NotificationSDKServerSettings settings)
            : this(credentials, settings, new ApnsClientFactory(), new FirebaseAppFactory())
        {

        }

        #endregion

        #region Public Events

        /// <summary>
        /// Event raised when a notification could not be sent
        /// </summary>
        public event SendNotificationErrorDelegate OnSendNotificationError
        {
            // Adds a handler without a lock: it builds a combined delegate from a snapshot and
            // publishes it with CompareExchange, retrying from the freshly read value whenever
            // another thread changed the field in between, so concurrent subscriptions are not
            // lost.
            add
            {
                SendNotificationErrorDelegate handler;
                SendNotificationErrorDelegate comparandHandler = sendNotificationError;
                do
                {
                    handler = comparandHandler;
                    SendNotificationErrorDelegate newHandler = (SendNotificationErrorDelegate)Delegate.Combine(handler, value);
                    // CompareExchange returns the field's value before the swap; if that differs
                    // from handler, the swap did not happen and the loop runs again from that
                    // value.
                    comparandHandler = Interlocked.CompareExchange(ref sendNotificationError, newHandler, handler);
                } while (comparandHandler != handler);
            }
            // Removal uses the same retry loop; Delegate.Remove returns the list unchanged when
            // value is not subscribed, and null once the last handler is gone.
            remove
            {
                SendNotificationErrorDelegate handler;
                SendNotificationErrorDelegate comparandHandler = sendNotificationError;
                do
                {
                    handler = comparandHandler;
                    SendNotificationErrorDelegate newHandler = (SendNotificationErrorDelegate)Delegate.Remove(handler, value);
                    comparandHandler = Interlocked.CompareExchange(ref sendNotificationError, newHandler, handler);
                } while (comparandHandler != handler);
            }
        }

        /// <summary>
        /// Event raised when a notification has been sent
        /// </summary>
        public event SendNotificationSuccessDelegate OnSendNotificationSuccess
        {
            // Same compare-and-swap subscription as the error event, applied to the success
            // delegate field.
            add
            {
                SendNotificationSuccessDelegate handler;
                SendNotificationSuccessDelegate comparandHandler = sendNotificationSuccess;
                do
                {
                    handler = comparandHandler;
                    SendNotificationSuccessDelegate newHandler = (SendNotificationSuccessDelegate)Delegate.Combine(handler, value);
                    comparandHandler = Interlocked.CompareExchange(ref sendNotificationSuccess, newHandler, handler);
                } while (comparandHandler != handler);
            }
            remove
            {
                SendNotificationSuccessDelegate handler;
                SendNotificationSuccessDelegate comparandHandler = sendNotificationSuccess;
                do
                {
                    handler = comparandHandler;
                    SendNotificationSuccessDelegate newHandler = (SendNotificationSuccessDelegate)Delegate.Remove(handler, value);
                    comparandHandler = Interlocked.CompareExchange(ref sendNotificationSuccess, newHandler, handler);
                } while (comparandHandler != handler);
            }
        }

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Sparse constructor
        /// </summary>
        /// <param name="credentials">Notification credentials</param>
        /// <param name="settings">SDK settings</param>
        /// <param name="clientFactory">iOS client factory</param>
        /// <param name="firebaseAppFactory">Android application factory</param>
        internal NotificationSDKServer(NotificationSDKServerCredentials credentials, NotificationSDKServerSettings settings, INotificationClientFactory clientFactory, IFirebaseAppFactory firebaseAppFactory)
        {
            // A null settings object falls back to defaults rather than failing.
            if (settings == null)
            {
                settings = new NotificationSDKServerSettings();
            }

            // All three limits must be positive; zero or a negative value in any of them rejects
            // construction before any sender or background task exists.
            if (settings.ThreadTimeout <= 0 || settings.ThreadMaxNumber <= 0 || settings.ConnectionTimeout <= 0)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.SETTINGS_INVALID);
            }

            // The initial and maximum counts are both ThreadMaxNumber, so with a value of 4 at
            // most four prepared sends run at once, and a fifth waits in SendWithThreadMaxNumber
            // until one releases.
            threadSemaphore = new SemaphoreSlim(settings.ThreadMaxNumber, settings.ThreadMaxNumber);
            notificationSenderIOSHttp2 = new ApnsSender(clientFactory, credentials, settings);
            notificationSenderAndroid = new FirebaseSender(firebaseAppFactory, credentials, settings);
            // The sweep loop starts here and keeps running until termination cancels it.
            sending = Task.Run(Notifications);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Send a notification. 
        /// </summary>
        /// <param name="zenmerexNotificationIdentifier">zenmerexNotificationIdentifier</param>
        /// <param name="notification">notification</param>
        public void SendNotification(string zenmerexNotificationIdentifier, Notification notification)
        {
            // Validation and preparation run synchronously on the caller's thread, so an invalid
            // identifier, a bad notification or a terminated instance throws straight to the
            // caller instead of reaching the error event.
            Task toSend = CreateSendingTask(zenmerexNotificationIdentifier, notification);
            // This record is built only after CreateSendingTask has passed, and that method has
            // already rejected a null notification, so reading TrackingIdentifier here cannot hit
            // null.
            NotificationRecord communication = new NotificationRecord { TrackingIdentifier = notification.TrackingIdentifier, Identifier = zenmerexNotificationIdentifier };

            // The send is already running; this wrapper only awaits it and raises the outcome
            // event. The wrapper is what the sweep loop and termination wait on.
            sendingQueue.Enqueue(Task.Run(() => SendNotificationAsync(toSend, communication)));
        }

        #endregion

        #region Private Services

        /// <summary>
        /// Sends a notification to one user
        /// </summary>
        /// <param name="zenmerexNotificationIdentifier">zenmerexNotificationIdentifier</param>
        /// <param name="notification">notification</param>
        private Task CreateSendingTask(string zenmerexNotificationIdentifier, Notification notification)
        {
            Func<Task> toSend;

            try
            {
                // Checked before parsing, so calls after termination fail with their own error
                // code.
                if (terminated)
                {
                    throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CALL_ON_TERMINATED_INSTANCE);
                }

                // A parse failure that is not already a NotificationSDKServerException ends up
                // wrapped as INTERNAL_ERROR by the catch below.
                NotificationIdentifier identifier = NotificationIdentifier.Parse(zenmerexNotificationIdentifier);
                // GetPlatformName parses the identifier again. For an unknown kind it returns
                // UNKNOWN, so the iOS title rule is skipped and the switch below then rejects the
                // identifier.
                CheckNotification(notification, GetPlatformName(zenmerexNotificationIdentifier));
                // Kind 1 goes to the Android sender and 2 to the iOS sender. PrepareSend returns a
                // function rather than a started task, so the send work only begins once a
                // semaphore slot is held.
                switch (identifier.Kind)
                {
                    case 1:
                        toSend = notificationSenderAndroid.PrepareSend(identifier, notification);
                        break;
                    case 2:
                        toSend = notificationSenderIOSHttp2.PrepareSend(identifier, notification);
                        break;
                    default:
                        throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.ZENMEREX_NOTIFICATION_IDENTIFIER_INVALID);
                }
            }
            catch (NotificationSDKServerException)
            {
                // SDK exceptions pass through unchanged so their specific error codes reach the
                // caller; anything else becomes INTERNAL_ERROR with the original as the inner
                // exception.
                throw;
            }
            catch (Exception e)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.INTERNAL_ERROR, e);
            }

            // Placed outside the try, so only preparation errors are translated; the returned task
            // carries any send failure on to SendNotificationAsync.
            return SendWithThreadMaxNumber(toSend);
        }

        /// <summary>
        /// Wrap a given task and limit the total number of concurrent running tasks with a thread semaphore.
        /// </summary>
        /// <param name="toSend">toSend</param>
        private Task SendWithThreadMaxNumber(Func<Task> toSend)
        {
            // The semaphore wait happens inside the task, so a full semaphore never blocks the
            // caller of SendNotification.
            async Task Action()
            {
                await threadSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    await toSend().ConfigureAwait(false);
                }
                finally
                {
                    // Released in finally so a failing send still frees its slot; without this,
                    // each failure would permanently lower the concurrency limit.
                    threadSemaphore.Release();
                }
            }

            // Task.Run with an async delegate returns a task that completes when Action finishes,
            // not when it first awaits.
            return Task.Run(Action);
        }

        /// <summary>
        /// Get the inactive iOS devices.
        /// </summary>
        [Obsolete("GetInactiveDevices is no longer supported by Apple. This function will return null")]
        public Dictionary<string, DateTime> GetIOSInactiveDevices()
        {
            return null;
        }

        /// <summary>
        /// Get the platform name from a given zenmerex notification identifier.
        /// </summary>
        /// <param name="zenmerexNotificationIdentifier">zenmerexNotificationIdentifier</param>
        public NotificationSDKServerPlatformNames GetPlatformName(string zenmerexNotificationIdentifier)
        {
            // Kind 1 maps to Android, 2 to iOS, and any other value to UNKNOWN.
            int platform = NotificationIdentifier.Parse(zenmerexNotificationIdentifier).Kind;

            return platform switch
            {
                1 => NotificationSDKServerPlatformNames.ANDROID,
                2 => NotificationSDKServerPlatformNames.IOS,
                _ => NotificationSDKServerPlatformNames.UNKNOWN,
            };
        }

        /// <summary>
        /// Get the payload length of a given notification.
        /// </summary>
        /// <param name="notification">notification</param>
        /// <param name="platformName">platformName</param>
        public int GetPayloadLength(Notification notification, NotificationSDKServerPlatformNames platformName)
        {
            // Validates first, so a null notification, a missing field or an iOS title containing
            // a line feed throws instead of returning a size.
            CheckNotification(notification, platformName);

            // Returns -1 for UNKNOWN, and only after the checks have passed.
            return platformName switch
            {
                NotificationSDKServerPlatformNames.ANDROID => FirebaseSender.ComputeNotificationSize(notification),
                NotificationSDKServerPlatformNames.IOS => ApnsSender.ComputePayloadSize(notification),
                _ => -1,
            };
        }

        /// <summary>
        /// Launch the errors' event
        /// </summary>
        /// <param name="communication">communication</param>
        /// <param name="exception">exception</param>
        private void FireSendNotificationError(NotificationRecord communication, NotificationSDKServerException exception)
        {
            // The null-conditional reads the delegate field once, so an unsubscribe racing with
            // this call cannot null it between the check and the invoke; with no handlers, nothing
            // happens.
            sendNotificationError?.Invoke(communication.TrackingIdentifier, communication.Identifier, exception);
        }

        /// <summary>
        /// Launch the successes' event
        /// </summary>
        /// <param name="communication">communication</param>
        private void FireSendNotificationSuccess(NotificationRecord communication)
        {
            // Same single read of the field as the error path; only the two identifiers are
            // passed, with no exception.
            sendNotificationSuccess?.Invoke(communication.TrackingIdentifier, communication.Identifier);
        }

        /// <summary>
        /// Check the validity of a given notification
        /// </summary>
        /// <param name="notification">notification</param>
        /// <param name="platformName">platformName</param>
        private static void CheckNotification(Notification notification, NotificationSDKServerPlatformNames platformName)
        {
            // The checks run in a fixed order and the first failure wins: a notification with a
            // null title and null content reports only NOTIFICATION_TITLE_NULL.
            if (notification == null)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_NULL);
            }

            if (notification.Title == null)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_TITLE_NULL);
            }

            // Only iOS titles are checked for line feeds; the same title passes for Android.
            if (platformName == NotificationSDKServerPlatformNames.IOS && notification.Title.Contains('\n'))
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_IOS_TITLE_CHARACTER_INVALID);
            }

            if (notification.Subject == null)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_SUBJECT_NULL);
            }

            if (notification.Content == null)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.NOTIFICATION_CONTENT_NULL);
            }
        }

        /// <summary>
        /// Periodically wait for the completed sending tasks until termination
        /// </summary>
        private async Task Notifications()
        {
            try
            {
                // The flag is checked once per pass. Termination also cancels the token, so a
                // pending delay ends at once instead of after up to five seconds.
                while (!terminated)
                {
                    // TakeWhile stops at the first unfinished task, so only the finished prefix is
                    // collected. With queue states done, done, running, done, it takes two and
                    // leaves the last finished task until the running one ends.
                    var tasks = sendingQueue.TakeWhile(e => e.IsCompleted).ToList();
                    // Dequeues as many items as were collected. Because this loop is the only code
                    // that dequeues, those are the same front tasks.
                    tasks.ForEach(e => sendingQueue.TryDequeue(out _));

                    // The collected tasks are already complete, so this await returns at once.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    // Polls every second while sends are finishing and every five seconds when
                    // nothing was cleared. Cancelling the token throws TaskCanceledException,
                    // which the empty catch turns into a normal exit.
                    await Task.Delay(tasks.Any() ? 1000 : 5000, tokenSource.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Notification sending
        /// </summary>
        private async Task SendNotificationAsync(Task toSend, NotificationRecord communication)
        {
            try
            {
                // Awaiting the already running send surfaces its exception here, so send failures
                // go to the error event rather than being thrown to a caller.
                await toSend.ConfigureAwait(false);
                // Success fires only after the send task has completed without error.
                FireSendNotificationSuccess(communication);
            }
            catch(NotificationSDKServerException exception)
            {
                FireSendNotificationError(communication, exception);
            }
            catch(Exception e)
            {
                // Unexpected exceptions are wrapped as INTERNAL_ERROR, so error handlers receive
                // an SDK exception with the original inside.
                FireSendNotificationError(communication, new NotificationSDKServerException(NotificationSDKServerErrorCodes.INTERNAL_ERROR, e));
            }
        }

        /// <summary>
        /// Terminate the Notification SDK synchronously.
        /// </summary>
        public void AwaitSendTerminationAndFinish()
        {
            // A second call throws, which is why Dispose checks the flag before calling in.
            if (terminated)
            {
                throw new NotificationSDKServerException(NotificationSDKServerErrorCodes.CALL_ON_TERMINATED_INSTANCE);
            }

            // Set first so CreateSendingTask rejects new sends while the queue drains.
            terminated = true;
            // Waits for every wrapper queued at this point, including ones the sweep loop has
            // already seen finish but not yet removed.
            Task.WaitAll(sendingQueue.ToArray());
            // Cancelling interrupts the loop's Task.Delay, so it exits without waiting out the
            // interval.
            tokenSource.Cancel();
            // Joining the loop here guarantees it has stopped using the token before the next line
            // disposes it.
            sending.Wait();
            // Disposed only after the loop has finished, since the loop passes this token to
            // Task.Delay.
            tokenSource.Dispose();
        }

        /// <summary>
        /// Dispose the Notification SDK.
        /// </summary>
        public void Dispose()
        {
            // Runs termination, then SuppressFinalize skips finalization for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sparse Dispose
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Skips the call once terminated, so Dispose after an explicit
            // AwaitSendTerminationAndFinish, or a second Dispose, does not throw.
            if (!terminated)
            {
                AwaitSendTerminationAndFinish();
            }
        }

        #endregion
    }
}
