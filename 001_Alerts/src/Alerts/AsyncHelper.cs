/*
 * Runs an async delegate to completion from synchronous code, blocking the caller. StartNew on the
 * default scheduler runs the delegate on a pool thread; Unwrap yields the inner task, and
 * GetResult rethrows its original exception instead of an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alerts
{
    internal static class AsyncHelper
    {
        private static readonly TaskFactory Factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None,
            TaskContinuationOptions.None, TaskScheduler.Default);

        internal static T RunSyncWithResult<T>(Func<Task<T>> func)
        {
            return Factory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        internal static void RunSync(Func<Task> func)
        {
            Factory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
