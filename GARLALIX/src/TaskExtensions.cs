using System;
using System.Threading;
using System.Threading.Tasks;

namespace GARLALIX
{
    public static partial class TaskExtensions
    {
        //  Typical usage:  await Task.Run(() => myTask).TimeoutAfter(5000);

        public static Task TimeoutAfter(this Task task, int millisecondsTimeout)
        {
            // Short-circuit #1: infinite timeout or task already completed
            if (task.IsCompleted || (millisecondsTimeout == Timeout.Infinite))
            {
                // Either the task has already completed or timeout will never occur.
                // No proxy necessary.
                return task;
            }

            // The proxy completes on whichever comes first, the timer or the wrapped task; TrySet
            // calls make the loser a no-op.
            var tcs = new TaskCompletionSource<VoidTypeStruct>();

            // Short-circuit #2: zero timeout
            if (millisecondsTimeout == 0)
            {
                // We've already timed out.
                tcs.SetException(new TimeoutException());
                return tcs.Task;
            }

            // Single-shot timer (period Infinite) that faults the proxy with TimeoutException; the
            // wrapped task keeps running after a timeout.
            var timer = new Timer(state =>
            {
                //Code to execute when the timer thread wakes up
                if (state is TaskCompletionSource<VoidTypeStruct> tcs1)
                    tcs1.TrySetException(new TimeoutException());
            }, tcs, millisecondsTimeout, Timeout.Infinite);

            // Runs on the pool synchronously with the task's completion, so the timer is disposed
            // as soon as the task ends and cannot fire afterwards.
            task.ContinueWith((antecedent, state) =>
            {
                if (state is Tuple<Timer, TaskCompletionSource<VoidTypeStruct>> tuple)
                {
                    tuple.Item1.Dispose();
                    MarshalTaskResults(antecedent, tuple.Item2);
                }
            }, Tuple.Create(timer, tcs), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

            return tcs.Task;
        }

        /// <summary>
        /// Copies the final state of source onto proxy. A non-generic source, or one of another
        /// result type, yields default(TResult).
        /// </summary>
        internal static void MarshalTaskResults<TResult>(Task source, TaskCompletionSource<TResult> proxy)
        {
            switch (source.Status)
            {
                case TaskStatus.Faulted:
                    // Passes the AggregateException's inner exceptions, so awaiting the proxy
                    // surfaces the first of them, not the wrapper.
                    proxy.TrySetException(source.Exception.InnerExceptions);
                    break;
                case TaskStatus.Canceled:
                    proxy.TrySetCanceled();
                    break;
                case TaskStatus.RanToCompletion:
                    Task<TResult> castedSource = source as Task<TResult>;
                    proxy.TrySetResult((castedSource == null ? default(TResult) : castedSource.Result));
                    break;
            }
        }

        // Using await and continuation
        // Optional TResult elided into Task
        public static async Task AwaitWithTimeout(this Task task, int millisecondsTimeout)
        {
            // Either the task has already completed or timeout will never occur.
            // No proxy necessary.
            if (task.IsCompleted || // Already done OR
                task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout)).ConfigureAwait(false)) // Delayed finished first
            {
                // Awaiting rethrows the task's own fault or cancellation rather than reporting a
                // timeout.
                await task; // Task is guaranteed to be done; unwrap any exceptions
            }
            else
            {
                // The wrapped task is not cancelled; it runs on unobserved.
                throw new TimeoutException();
            }
        }
    }
}
