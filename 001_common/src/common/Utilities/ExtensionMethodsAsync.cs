/*
 * Async helpers around events and processes. WaitForEventAsync subscribes a handler and optionally
 * awaits a task expected to raise the event. It then awaits a TaskCompletionSource that
 * HandleEvent completes with the first event arguments passing an optional condition. A cancelled
 * wait is reported as TimeoutException, and the handler is unsubscribed in a finally block.
 * LogProcessInformation writes the PID, exit state and arguments of a set of processes to a
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace common.Utilities
{
    public static class ProcessExtensionMethods
    {
        public static void LogProcessInformation(this IEnumerable<Process> processes, Logger logger)
        {
            // Enumerates the sequence once, reusing it when it already is an array, so the count
            // and the joined text see the same processes.
            var processList = processes as Process[] ?? processes.ToArray();
            var processInformation = string.Join("\n\t", processList.Select(p => $"[PID={p.Id},HasExited={p.HasExited},Arguments={p.StartInfo.Arguments}]"));
            logger.LogInfo(
                $"There are now {processList.Length} instances of still running. The processes are [{processInformation}]"
                );
        }
    }

    public static class WaitForEventExtensionMethods
    {
        /// <summary>
        /// Shared by all waits; when true, cancellations and both matching and non-matching events
        /// are also logged at debug level.
        /// </summary>
        public static bool DebugEvents { get; set; }

        /// <summary>
        /// The event instance itself is not used; this overload only makes the call available as an
        /// extension and forwards to the static version.
        /// </summary>
        public static Task<T> WaitForEventAsync<T>(this EventHandler<T> theEvent, Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Logger logger, CancellationToken token, Func<Task> taskThatTriggersEvent, string eventName = null, Func<T, bool> condition = null, string conditionMsg= null)
            where T : EventArgs
        {
            return WaitForEventAsync<T>(subscribe, unsubscribe, logger, token, taskThatTriggersEvent, eventName, condition, conditionMsg);
        }
        
        /// <summary>
        /// Helper method that works with an event to await for an event (once) until it occurs
        /// </summary>
        /// <param name="subscribe">e.g. eventEmitter => eventEmitter.Event += aEventHandler </param>
        /// <param name="unsubscribe">e.g. eventEmitter => eventEmitter.Event -= aEventHandler </param>
        /// <param name="logger">use for logging</param>
        /// <param name="token"></param>
        /// <param name="taskThatTriggersEvent">optional task awaited after subscribing, expected to cause the event</param>
        /// <param name="eventName">name used in log and exception messages, defaults to the name of <typeparamref name="T"/></param>
        /// <param name="condition">optional condition the event arguments must fulfil</param>
        /// <param name="conditionMsg">description of the condition</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static async Task<T> WaitForEventAsync<T>(Action<EventHandler<T>> subscribe,
            Action<EventHandler<T>> unsubscribe, 
            Logger logger, 
            CancellationToken token,
            Func<Task> taskThatTriggersEvent,
            string eventName = null,
            Func<T, bool> condition = null, string conditionMsg = null) where T : EventArgs
        {
            TaskCompletionSource<T> tcs  = new TaskCompletionSource<T>();
            eventName = eventName ?? typeof(T).Name;

            // ReSharper disable once AccessToModifiedClosure
            EventHandler<T> handler = (o, e) => HandleEvent(logger, eventName, condition, conditionMsg, e, tcs);

            // Important: You need to capture the registration so you can deregister and prevent a memory leak!
            Action cancelComplete = () =>
            {
                if (DebugEvents)
                {
                    logger?.LogDebug(AddConditionMsg($"Waiting for {eventName} event was cancelled", condition, conditionMsg));
                }
                tcs.SetCanceledEx(logger);
            };
            try
            {
                // Subscribing before the triggering task runs means an event raised during that
                // task is not missed.
                subscribe(handler);
                logger?.LogDebug(AddConditionMsg($"Waiting for {eventName}", condition, conditionMsg));

                // Disposing the registration removes cancelComplete from the token; if the token
                // is already cancelled, Register runs it at once.
                using (token.Register(cancelComplete))
                {
                    if (taskThatTriggersEvent != null)
                    {
                        // If the triggering task fails, its wrapped exception propagates without
                        // waiting for the event; the finally block still unsubscribes.
                        await ExecuteTaskThatTriggersEvent(taskThatTriggersEvent, eventName);
                    }

                    try
                    {
                        return await tcs.Task;
                    }
                    catch (TaskCanceledException e)
                    {
                        // Cancellation is reported as a timeout, keeping the TaskCanceledException
                        // as the inner exception.
                        throw new TimeoutException(AddConditionMsg($"Timed out waiting for {eventName}", condition, conditionMsg), e);
                    }
                }
            }
            finally
            {
               unsubscribe(handler);
            }
        }

        private static void HandleEvent<T>(Logger logger, string eventName, Func<T, bool> condition, string conditionMsg, T e, TaskCompletionSource<T> tcs)
            where T : EventArgs
        {
            try
            {
                // A null condition accepts the first event; otherwise non-matching events are
                // ignored and the wait continues.
                if (condition == null || condition(e))
                {
                    tcs.SetResultEx(e, logger);
                    if (DebugEvents)
                    {
                        logger?.LogDebug(AddConditionMsg($"Got {eventName}", condition, conditionMsg));
                    }
                }
                else if (DebugEvents)
                {
                    logger?.LogDebug($"Got {eventName}, but it did not match condition {conditionMsg}");
                }
            }
            catch (Exception ex)
            {
                // An exception from the condition or from completing tcs fails the wait instead of
                // propagating into the code that raised the event.
                tcs.SetExceptionEx(ex, logger);
            }
        }

        /// <summary>
        /// Adds the event name to the message, keeping the exception type for timeouts and
        /// cancellations; any other exception becomes a plain Exception.
        /// </summary>
        private static async Task ExecuteTaskThatTriggersEvent(Func<Task> taskThatTriggersEvent, string eventName)
        {
            try
            {
                await taskThatTriggersEvent();
            }
            catch (TimeoutException e)
            {
                throw new TimeoutException($"Timed out when awaiting task that should trigger {eventName}: {e.Message}", e);
            }
            catch (TaskCanceledException e)
            {
                throw new TaskCanceledException($"Task cancelled while awaiting task that should trigger {eventName}: {e.Message}", e);
            }
            catch (Exception e)
            {
                throw new Exception($"Exception when awaiting task that should trigger {eventName}: {e.Message}", e);
            }
        }

        /// <summary>
        /// E.g. "Waiting for Foo" with conditionMsg "id is 3" becomes "Waiting for Foo matching
        /// condition 'id is 3'"; without a condition the text is unchanged.
        /// </summary>
        private static string AddConditionMsg<T>(string msg, Func<T, bool> condition, string conditionMsg)
            where T : EventArgs
        {
            if (condition != null)
            {
                msg += $" matching condition '{conditionMsg}'";
            }

            return msg;
        }
    }
}
