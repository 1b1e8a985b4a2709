using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Properties;
using common.Utilities;
using common.ServicePort.common;
using common.ServicePort.sensor;
using common.ServicePort.Messages;

namespace common.ServicePort
{
    /// <summary>
    /// Extension helpers for sending service-port messages and waiting for replies, resets, boot
    /// completion and the bootloader. Retries and Nack handling follow the rules commented below.
    /// </summary>
    public static class ServicePortExtensions
    {
        /// <summary>
        /// A timeout while reading the revision is swallowed only when ensureCorrectFirmware is
        /// set, since the firmware check follows. Otherwise the TimeoutException propagates to the
        /// caller.
        /// </summary>
        public static async Task ConnectAsync(this GS01Base gs01, bool checkRevision = true, bool ensureCorrectFirmware = true, string expectedFirmware = null)
        {
            gs01.ServicePort.Connect();
            
            if (checkRevision)
            {
                try
                {
                    await gs01.GetFwRevisionAsync().ConfigureAwait(false);
                }
                catch(TimeoutException ex) when (ensureCorrectFirmware)
                {
                    gs01.Log.LogWarning("Failed to get FW revision: {0}. Proceeding because ensureCorrectFirmware is true.", ex.Message);
                }
            }
            // This runs even when the revision read above was skipped or timed out.
            if (ensureCorrectFirmware)
            {
                await gs01.EnsureCorrectFirmwareAsync(expectedFirmware).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Convenient method to wait for a message without having to use the nasty MessageRecevied handler.
        /// NoteL cancel any previous requests so they don't make your responses all confused.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="servicePort"></param>
        /// <param name="taskThatTriggersRequest"></param>
        /// <param name="failOnNack"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static async Task<T> WaitForMsgAsync<T>(this IServicePort servicePort, Func<Task> taskThatTriggersRequest, bool failOnNack = true, Func<T, bool> condition = null, string conditionMsg = null, TimeSpan? timeout = null, CancellationToken? cancellationToken = null) where T : ServicePortMessage
        {
            if (servicePort == null)
            {
                throw new ArgumentNullException("servicePort");
            }
            if (!servicePort.IsConnected)
            {
                throw new ServicePortException($"{servicePort} is not connected!");
            }
            // Two seconds is the default wait when neither a timeout nor a token is given.
            TimeSpan actualTimeout = timeout ?? TimeSpan.FromSeconds(2);
            // The timeout only applies when no token is supplied. A supplied token alone decides
            // how long the wait lasts.
            CancellationToken actualToken = cancellationToken ?? new CancellationTokenSource(actualTimeout).Token;
            
            Func<GS01EventArgs, bool> filter =
                arg =>
                {
                    // The Nack test runs before the type test, so with failOnNack a Nack fails the
                    // wait even when T could never match it. With failOnNack false, a Nack is
                    // returned only if it is a T and passes the condition.
                    if (failOnNack && arg.Message.Operation == eServicePortOperation.Nack)
                    {
                        throw new NackException(arg.Message);
                    }
                    var msg = arg.Message as T;
                    if (msg == null)
                    {
                        return false;
                    }
                    // With no condition, any message of type T is accepted.
                    return condition?.Invoke(msg) ?? true;
                };
            
            if (string.IsNullOrEmpty(conditionMsg))
            {
                conditionMsg = $"message is {typeof(T).Name}";
            }
            
            GS01EventArgs result = await WaitForEventExtensionMethods.WaitForEventAsync<GS01EventArgs>(
                h => servicePort.MessageReceived += h,
                h => servicePort.MessageReceived -= h,
                servicePort.Logger,
                actualToken,
                taskThatTriggersRequest,
                "serviceport reponse ",
                filter,
                conditionMsg).ConfigureAwait(false);

            // The filter admits only T instances, so this cast matches what the filter accepted.
            return (T) result.Message;
        }

        /// <summary>
        /// Reset the device and wait for the command-line to respond:
        /// WaitForBootToComplete defaults to true.
        /// </summary>
        public static async Task ResetAsync(this IServicePort servicePort,
            bool waitForBootToComplete = true,
            bool failOnSensorError = true)
        {
            // The mode is switched before the reset is written, so the reset and the reboot that
            // follows are received in WaitForReset mode.
            servicePort.SerialMode = eSerialMode.WaitForReset;

            // Task.Run starts the reset write right away. In the boot-wait branch the lambda hands
            // back this same running task instead of starting a second write.
            Task writeResetTask = Task.Run(async () =>
            {
                var resetMsg = new ServicePortMessage(ServicePortAttribute.AppReset, eServicePortOperation.Write, null);
                try
                {
                    // With maxRetries: 1 the reset is written at most twice before the
                    // TimeoutException handled below.
                    await servicePort.WriteAndWaitForResponseAsync(resetMsg, maxRetries: 1)
                        .ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    // If the Gs01 was in the services menu when we tried to send the reset message then we will wait forever.
                    // passing in an expiring CancelationToken only cancels the wait, not the actual data send - so we write 
                    // a bogus char - 'r' to attemmpe to snap out of the menu
                    // Note: we used to write a cancel ^X but on bootload it causes a reboot vs. responding 
                    //  with a reset confirmation
                    servicePort.Logger.LogWarning("Timeout waiting for ack on reset message, attempting to get out of stuck bootloader by writing 'r' - proceeding to wait for reboot to complete");
                    servicePort.Write("r");
                }
            });


            // Without the boot wait, this returns as soon as the reset, or the fallback 'r', has
            // been written.
            if (waitForBootToComplete)
            {
                // Note: We tell Rev2s to go into Waitforreset mode before sending reset
                await servicePort.WaitForRebootAsync(() => writeResetTask, failOnSensorError: failOnSensorError);
            }
            else
            {
                await writeResetTask;
            }
        }


        public static async Task WaitForResetEventAsync(this IServicePort servicePort, Func<Task> taskThatTriggersReset, CancellationToken cancellationToken)
        {
            // The mode is set before the caller's trigger runs, so a reset caused by the trigger
            // is already seen in WaitForReset mode.
            Func<Task> triggerReboot = async () =>
            {
                // We should let GS01Base handle this, but set it anyway just in case..
                servicePort.SerialMode = eSerialMode.WaitForReset;

                await taskThatTriggersReset();
            };

            await WaitForEventExtensionMethods.WaitForEventAsync<EventArgs>(
                h => servicePort.ResetDetected += h,
                h => servicePort.ResetDetected -= h,
                servicePort.Logger,
                cancellationToken,
                triggerReboot,
                "ResetDetected");
        }

        /// <summary>
        /// Wait for boot to complete (ServicePortBootCompleteMessage recevied), or for the command prompt (Rev2) to be available
        /// </summary>
        /// <param name="servicePort"></param>
        /// <param name="taskThatTriggersReboot"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static async Task WaitForRebootAsync(this IServicePort servicePort,
            Func<Task> taskThatTriggersReboot,
            TimeSpan? timeout = null,
            bool failOnPanic = true,
            bool failOnSensorError = true)
        {
            Logger logger = servicePort.Logger;
            logger.LogDebug("Waiting for ServicePortBootCompleteMessage or command prompt");

            // With the default 60 s, cts fires at 60 s and cancelTimeout is 62 s, two seconds
            // after the source's deadline.
            TimeSpan mainTimeout = timeout ?? TimeSpan.FromSeconds(60);
            TimeSpan cancelTimeout = mainTimeout.Add(TimeSpan.FromSeconds(2));

            var sensorInitAttributes = new List<string>
            {
                "SENSOR_ATTRID_SYSTEMP_INIT_STATUS",
                "SENSOR_ATTRID_OS_INIT_STATUS",
                "SENSOR_ATTRID_US_INIT_STATUS"
            };
            
            using (var cts = new CancellationTokenSource(mainTimeout))
            {
                List<Task> tasks = new List<Task>();
                

                try
                {
                    // Set before both waiters start, because seeing the boot-complete message
                    // switches the mode back, as noted below.
                    servicePort.SerialMode = eSerialMode.WaitForReset;
                    
                    Task<ServicePortMessage> tWaitForBootMsg =
                        servicePort.WaitForMsgAsync<ServicePortMessage>(
                            taskThatTriggersReboot,
                            failOnNack: false,
                            condition: response =>
                            {
                                if (response is ServicePortBootCompleteMessage)
                                {
                                    return true;
                                }
                                if (response is ServicePortPanicMessage)
                                {
                                    // A panic ends the wait only when failOnPanic is set.
                                    // Otherwise it is ignored and the wait continues for
                                    // boot-complete or the prompt.
                                    return failOnPanic;
                                }
                                // Single() requires each init-status payload to be exactly one
                                // byte, and any other length throws InvalidOperationException. A
                                // nonzero status byte aborts the boot wait with
                                // SensorInitException.
                                if (failOnSensorError && 
                                    sensorInitAttributes.Contains(response.Attribute.AttributeIdString) &&
                                    response.Data.Single() != 0)
                                {
                                    throw new SensorInitException($"Sensor init failure: {response}");
                                }
                                return false;
                            },
                            conditionMsg: $"response is {nameof(ServicePortBootCompleteMessage)}" +
                            $"{(failOnPanic?$" or a {nameof(ServicePortPanicMessage)}":"")}",
                            timeout: cancelTimeout,
                            cancellationToken: cts.Token);

                    // The prompt waiter gets a no-op trigger because the boot-message waiter
                    // already runs taskThatTriggersReboot. Passing it here too would trigger the
                    // reboot twice.
                    Task<string> tWaitForRev2CmdPrompt = servicePort.WaitForCmdPromptAsync(
                        cts.Token,
                        () =>
                        {
                            // We don't actually need to write to the serial port - we're just waiting for the prompt.
                            return Task.FromResult(true);
                        });

                    tasks.AddRange(new Task[]
                    {
                        tWaitForBootMsg,
                        tWaitForRev2CmdPrompt
                    });
                    
                    // WhenAny also returns when a task faults or is cancelled, so each status is
                    // checked below. If both tasks have finished, the boot-message path is taken
                    // first.
                    await Task.WhenAny(tasks).ConfigureAwait(false);

                    logger.LogDebug($"WaitForBoot task status:{tWaitForBootMsg.Status}, WaitForCmdPromptTask:{tWaitForRev2CmdPrompt.Status}");
                    if (tWaitForBootMsg.Status == TaskStatus.RanToCompletion)
                    {
                        if (tWaitForBootMsg.Result is ServicePortBootCompleteMessage)
                        {
                            logger.LogDebug($"{nameof(ServicePortBootCompleteMessage)} message detected...");

                            // WaitForMsgAsync will set gs01.SerialMode = Normal as soon as it sees the boot complete message
                            // When that happens other threads (taskThatTriggersReboot) will look for the prompt and sometimes send a bogus 
                            // space character (' ')
                            // When this happens, gs01.WriteAndWaitForResponseAsync() will drop the response and time out, causing things like
                            // SerialNumberPrefixCli.GetAsync() to fail.  You still need to report the bootcomplete message, but other things like
                            // WaitForRebootAsync() also need to wait for the Reset event to be raised before proceeding.
                            await servicePort.WaitForOnMessageReceivedEventHandlersAsync(cts.Token);
                        }
                        else
                        {
                            var msgPanic = tWaitForBootMsg.Result as ServicePortPanicMessage;
                            if (msgPanic != null)
                            {
                                if (failOnPanic)
                                {
                                    throw new Gs01PanicException(msgPanic, "Got PANIC while waiting for boot:");
                                }
                                else
                                {
                                    logger.LogDebug(
                                        $"Got PANIC {msgPanic} while waiting for boot, proceeding because failOnPanic is false...");
                                }
                            }
                        }
                    }
                    else if (tWaitForRev2CmdPrompt.Status == TaskStatus.RanToCompletion)
                    {
                        logger.LogDebug("Command prompt detected...");

                        // Ok to do things now.
                    }
                    else
                    {
                        // One of the above will have thrown an exception by now, but if not:
                        List<Exception> exceptions = new List<Exception>();

                        // Exception is non-null only for a faulted task. A cancelled task adds
                        // nothing, so it falls into the count-0 timeout case.
                        if (tWaitForBootMsg.Exception != null)
                        {
                            exceptions.AddRange(tWaitForBootMsg.Exception.InnerExceptions);
                        }
                        if (tWaitForRev2CmdPrompt.Exception != null)
                        {
                            exceptions.AddRange(tWaitForRev2CmdPrompt.Exception.InnerExceptions);
                        }
                        switch (exceptions.Count)
                        {
                            case 0:
                                // This case also covers a waiter that ended by cancellation rather
                                // than by an exception.
                                throw new TimeoutException($"Timed out waiting {mainTimeout} for boot message or command prompt.");
                            case 1:
                                throw exceptions.Single();
                            default:
                                throw new AggregateException(exceptions);
                        }
                    }

                }
                finally
                {
                    // Cancelling the shared source ends whichever waiter is still running so
                    // WhenAll can observe it. If that waiter fails with anything other than
                    // cancellation or timeout, the rethrow below replaces any exception already
                    // thrown in the try block.
                    cts.Cancel();
                    try
                    {
                        // cancel the remaining task
                        await Task.WhenAll(tasks).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is TaskCanceledException || ex is TimeoutException)
                    {
                        // we expect one of the tasks to be cancelled - don't log it or rethrow it           
                    }
                    catch (Exception other)
                    {
                        logger.LogWarning(@"WaitForReboot fails:" + other);
                        throw;
                    }
                }
            }
        }
        
        /// <summary>
        /// Wait for the bootloader to be ready
        /// </summary>
        /// <param name="servicePort"></param>
        /// <param name="actionThatTriggersReboot">Task that triggers the bootloader to restart</param>
        /// <param name="token">this token with the timeout for cancel the operation</param>
        /// <returns></returns>
        public static async Task WaitForBootloaderReadyAsync(this IServicePort servicePort,
            Action actionThatTriggersReboot,
            CancellationToken token)
        {
            IGs01BootloaderHelper helper = IoC.Get<IGs01BootloaderHelper>();

            // The action runs synchronously before the first state poll, so the first poll already
            // sees its effect.
            actionThatTriggersReboot?.Invoke();
            await helper.GetStateAsync(servicePort, 2);
            // Cancellation is checked only between polls, and the token is not passed to
            // GetStateAsync. A poll already in progress therefore runs to completion, and the
            // deadline can be overrun by one poll.
            while (helper.AppState != eApplicationState.Bootloader && !token.IsCancellationRequested)
            {
                await helper.GetStateAsync(servicePort, 2);
            }
            if (token.IsCancellationRequested)
            {
                throw new TimeoutException($"Timed out waiting for bootloader ready, State is now {helper.AppState}");
            }
        }

        public static async Task<ServicePortLogMessage> WaitForLogMessageAsync(this IServicePort servicePort, string logMessage, CancellationToken? cancellationToken)
        {
            try
            {
                // The trigger is a no-op because this only listens. Because failOnNack is true, a
                // Nack during the wait throws NackException rather than the TimeoutException
                // below. With no token, WaitForMsgAsync's 2 s default applies.
                return await servicePort.WaitForMsgAsync<ServicePortLogMessage>(
                    () => Task.FromResult(true),
                    true,
                    logMsg => logMsg.Message.Contains(logMessage),
                    $"a log message containing '{logMessage}'",
                    cancellationToken: cancellationToken);

            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is TimeoutException)
            {
                // Cancellation and timeout are both reported as TimeoutException, with the
                // original kept as the inner exception.
                throw new TimeoutException($"{nameof(WaitForLogMessageAsync)}('{logMessage}') was cancelled", ex);
            }
        }

        /// <summary>
        /// Alias for WriteAndWaitForResponseAsync().
        /// </summary>
        public static Task<T> WriteAndWaitForResponseAsync<T>(
            this IServicePort servicePort,
            T msg,
            int maxRetries = 1,
            bool failOnNack = true,
            Func<T, bool> condition = null,
            string conditionMsg = null,
            TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null) where T : ServicePortMessage
        {
            return servicePort.WriteAndWaitForResponseAsync<T, T>(msg, maxRetries, failOnNack, condition, conditionMsg, timeout, cancellationToken);
        }
        
        /// <summary>
        /// Alias for WriteAndWaitForResponseAsync().
        /// </summary>
        public static Task<ServicePortMessage> WriteAndWaitForAckAsync(
            this IServicePort servicePort,
            ServicePortMessage msg,
            int maxRetries = 1,
            bool failOnNack = true,
            TimeSpan? timeout = null)
        {
            // maxRetries is passed as the retry count. The condition and description are left null
            // so the defaults from the request apply.
            return servicePort.WriteAndWaitForResponseAsync<ServicePortMessage>(msg, maxRetries, failOnNack, null, null, timeout, null);
        }
        
        public static async Task<TOut> WriteAndWaitForResponseAsync<TIn,TOut>(
            this IServicePort servicePort,
            TIn msg,
            int maxRetries = 1,
            bool failOnNack = true,
            Func<TOut, bool> condition = null,
            string conditionMsg = null,
            TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null) where TIn : ServicePortMessage where TOut : ServicePortMessage
        {
            // The arguments are passed as (failOnNack, maxRetries), not in this method's own
            // order, because the single-type overload takes (request, failOnNack, retries).
            // maxRetries becomes that overload's retries count.
            return await servicePort.WriteAndWaitForResponseAsync<TOut>(msg, failOnNack, maxRetries, condition, conditionMsg, timeout, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Wait for a ServicePortMessage of type T. If a msg is provided, then write the message and then wait for any response to msg. If T is ServicePortMessage then any response will do.
        /// If the condition is supplied, it will be used to select only messages that meet your condition in addition to meeting the above constraints.
        /// </summary>
        /// <typeparam name="T">Must inherit ServicePortMessage</typeparam>
        /// <param name="servicePort"></param>
        /// <param name="request">The message that triggers the target message, or null if no trigger message is needed.</param>
        /// <param name="failOnNack">Wait for a NACK and throw NackException if one occurs</param>
        /// <param name="retries">The number of times to retry on timeout.</param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static async Task<T> WriteAndWaitForResponseAsync<T>(
            [NotNull] this IServicePort servicePort,
            ServicePortMessage request = null,
            bool failOnNack = true,
            int retries = 2,
            Func<T, bool> condition = null,
            string conditionMsg = null,
            TimeSpan? timeout = null,
            CancellationToken? cancellationToken = null) where T : ServicePortMessage
        {
            if (servicePort == null)
            {
                throw new ArgumentNullException(nameof(servicePort));
            }
            if (!servicePort.IsConnected)
            {
                throw new ServicePortException($"{servicePort} is not connected!");
            }

            // The description is built before the default IsResponse condition is filled in below,
            // so a defaulted condition never shows up as "satisfying custom condition".
            conditionMsg = UpdateConditionMsg(request, condition, conditionMsg);
            if (condition == null && request != null)
            {
                // Without a caller condition, a request is matched only by a message that
                // IsResponse pairs with it.
                condition = response => response.IsResponse(request);
            }

            try
            {
                var tWaitForMsg = servicePort.WaitForMsgAsync(
                    () =>
                    {
                        if (request != null)
                        {
                            // Write is synchronous; Task.Run wraps it so the trigger returns a
                            // Task as WaitForMsgAsync expects.
                            return Task.Run((() => servicePort.Write(request)));
                        }
                        else
                        {
                            return Task.FromResult(true);
                        }
                    },
                    failOnNack: failOnNack,
                    condition: condition,
                    conditionMsg: conditionMsg,
                    timeout: timeout,
                    cancellationToken: cancellationToken);
                T response = await tWaitForMsg;
                if (response == null)
                {
                    throw new ServicePortException($"Response from {nameof(tWaitForMsg)} was null! Unit test setup error? tWaitForMsg.Status:{tWaitForMsg.Status}");
                }
                
                // When we get the response, wait for all attached event handlers to return. Most importantly, gs01.CurrentState needs to
                // be updated with the new data, but other external code may need to process the message also.
                await WaitForOnMessageReceivedEventHandlersAsync(servicePort, cancellationToken).ConfigureAwait(false);

                return response;
            }
            catch (Exception ex) when (retries > 0 && cancellationToken?.IsCancellationRequested != true && (ex is TaskCanceledException || ex is TimeoutException))
            {
                string msg = $"Timed out waiting {timeout} for response to {request} satisfying {conditionMsg}. Retrying {retries} times.";
                servicePort.Logger?.LogWarning(msg);

                // The recursive call passes the already-built conditionMsg and the defaulted
                // condition, so UpdateConditionMsg keeps them unchanged.
                return await WriteAndWaitForResponseAsync(servicePort, request, failOnNack, retries - 1, condition, conditionMsg, timeout, cancellationToken);
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is TimeoutException)
            {
                string msg = $"Timed out waiting {timeout} for response";
                if (request != null)
                {
                    msg += " to {0}-{1}".SafeStringFormat(request.Operation, request.Attribute);
                }
                if (condition != null)
                {
                    msg += " " + (conditionMsg ?? "satisfying the condition");
                }
                servicePort.Logger?.LogWarning(msg); 
                // Let calling code decide what to do on timeout - this is what happens on timeout anyway.
                throw new TimeoutException(msg, ex);
            }

            catch (Exception ex) when (IsNackThatShouldBeHandledException(ex, failOnNack) && (!failOnNack || retries > 0))
            {
                if (!failOnNack)
                {
                    // If we set failOnNack false wait for a response - the NACK just means we didn't set the condition
                    // Example : Disarm bleebus or produce actuation - bleebus will come back as NACK - because the
                    // device is in bomb sleep ( the test conductor still sees it as "now not armed" which is 
                    // what they are waiting for
                    T nackedMessage = ex.GetNackMessage<T>();
                    // A null here means the Nack did not carry a T, so it cannot stand in for the
                    // awaited response.
                    if (nackedMessage == null)
                    {
                        ServicePortMessage actualNackMsg = ex.GetNackMessage<ServicePortMessage>();
                        servicePort.Logger.LogWarning($"Got a NAck while waiting for {typeof(T).Name}. NAck was {actualNackMsg.GetType().Name}. Throwing NAckException even if failOnNack is false");
                        throw;  // Something we didn't expect - throw the Nack that was expect
                    }
                    return nackedMessage;
                }
                else
                {
                    // On a UART overflow Nack the same request is written again, which uses up one
                    // retry.
                    servicePort.Logger.LogInfo("RX Error detected - will retransmit");
                    return await WriteAndWaitForResponseAsync(servicePort, request, failOnNack, retries - 1, condition, conditionMsg, timeout, cancellationToken);
                }
            }
        }

        static bool IsNackThatShouldBeHandledException(Exception ex, bool failOnNack)
        {
            var nackMsg = ex.GetNackMessage<ServicePortMessage>();
            if (nackMsg == null)
            {
                return false;
            }
            if (!failOnNack)
            {
                return true;
            }
            // With failOnNack set, a UART RX overflow is the only Nack treated as recoverable by
            // retransmission.
            return ServicePortUartMessage.IsUartRxOverflow(nackMsg);
        }

        static T GetNackMessage<T>(this Exception ex) where T : ServicePortMessage
        {
            // This takes the NackException itself, or the first NackException wrapped inside an
            // AggregateException.
            var nack = ex as NackException ?? (ex as AggregateException).InnerExceptions.First(e => e is NackException) as NackException;
            // The as-cast yields null when the nacked message is not a T, and callers treat that
            // as "not usable as the response".
            return nack?.ServicePortMessage as T;
        }

        static string UpdateConditionMsg<T>(ServicePortMessage request, Func<T, bool> condition, string conditionMsg) where T : ServicePortMessage
        {
            // A caller-supplied description is kept as is. Otherwise, for a request on attribute A
            // with T = ServicePortLogMessage and a condition, the result reads "is response to A
            // and is a ServicePortLogMessage and satisfying custom condition …". With no request,
            // T = ServicePortMessage and no condition, it is the empty string.
            if (string.IsNullOrEmpty(conditionMsg))
            {
                var msgList = new List<string>();
                if (request != null)
                {
                    msgList.Add($"is response to {request.Attribute}");
                }
                // If T is ServicePortMessage, then there is no reason to have this constraint (any response will satisfy in this case)
                if (typeof(T) != typeof(ServicePortMessage))
                {
                    msgList.Add($"is a {typeof(T).Name}");
                    
                }
                if (condition != null)
                {
                    msgList.Add($"satisfying custom condition {condition}");
                }
                conditionMsg = string.Join(" and ", msgList);
            }
            return conditionMsg;
        }

        /// <summary>
        ///  If servicePort is of Type RealServicePort, then RaiseMessageReceivedEvent() will wait for all event handlers to finish.
        /// </summary>
        /// <param name="servicePort"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task WaitForOnMessageReceivedEventHandlersAsync(this IServicePort servicePort, CancellationToken? cancellationToken)
        {
            // For any other IServicePort implementation this returns at once without waiting.
            var realServicePort = servicePort as RealServicePort;
            if (realServicePort != null)
            {
                await realServicePort.WaitForOnMessageReceivedEventHandlersAsync(cancellationToken);
            }

        }

        public static Task<ServicePortMessage> WriteAndWaitForAckAsync(
            this IServicePort servicePort,
            string attributeId,
            eServicePortOperation operation,
            IEnumerable<byte> payload = null,
            int maxRetries = 1,
            bool failOnNack = true,
            TimeSpan? timeout = null)
        {
            ServicePortMessage msg = new ServicePortMessage(attributeId, operation, payload);
            return servicePort.WriteAndWaitForAckAsync(msg, maxRetries, failOnNack, timeout);
        }

        public static Task<ServicePortMessage> WriteAndWaitForAckAsync(
            this IServicePort servicePort,
            eModuleId objectId,
            byte attributeId,
            eServicePortOperation operation,
            IEnumerable<byte> payload = null,
            int maxRetries = 1,
            bool failOnNack = true,
            TimeSpan? timeout = null)
        {
            ServicePortMessage msg = new ServicePortMessage(objectId, attributeId, operation, payload);
            return servicePort.WriteAndWaitForAckAsync(msg, maxRetries, failOnNack, timeout);
        }

        /// <summary>
        /// throws ServicePortException of timeout
        /// </summary>
        /// <param name="gs01"></param>
        /// <param name="objectId"></param>
        /// <param name="attributeId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async static Task WriteAttributeAsync(this GS01Base gs01, eModuleId objectId, byte attributeId, byte value)
        {
            await gs01.WriteAttributeAsync(new ServicePortAttribute(objectId, attributeId), value).ConfigureAwait(false);
        }

        /// <summary>
        /// throws ServicePortException of timeout
        /// </summary>
        /// <param name="gs01"></param>
        /// <param name="objectId"></param>
        /// <param name="attributeId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async static Task WriteAttributeAsync(this GS01Base gs01, eModuleId objectId, byte attributeId, IByteConvertable value)
        {
            await gs01.WriteAttributeAsync(new ServicePortAttribute(objectId, attributeId), value).ConfigureAwait(false);
        }

        /// <summary>
        /// throws ServicePortException of timeout
        /// </summary>
        /// <param name="gs01"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async static Task WriteAttributeAsync(this GS01Base gs01, ServicePortAttribute attribute, byte value)
        {
            // WriteAndWaitForAckAsync defaults to one retry, so a write that times out is sent
            // once more before TimeoutException is thrown.
            var msg = new ServicePortMessage(attribute, eServicePortOperation.Write).Add(value);
            await gs01.ServicePort.WriteAndWaitForAckAsync(msg).ConfigureAwait(false);
        }

        /// <summary>
        /// throws ServicePortException of timeout
        /// </summary>
        /// <param name="gs01"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async static Task WriteAttributeAsync(this GS01Base gs01, ServicePortAttribute attribute, IByteConvertable value)
        {
            // Both arguments are checked up front because value.AsBytes() and the message
            // constructor depend on them.
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            var msg = new ServicePortMessage(attribute, eServicePortOperation.Write).Add(value.AsBytes());
            await gs01.ServicePort.WriteAndWaitForAckAsync(msg).ConfigureAwait(false);
        }

        /// <summary>
        /// throws ServicePortException of timeout
        /// </summary>
        /// <param name="gs01"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async static Task WriteAttributeUint16Async(this GS01Base gs01, ServicePortAttribute attribute, UInt16 value)
        {
            var msg = new ServicePortMessage(attribute, eServicePortOperation.Write).Add(value.AsBytes());
            await gs01.ServicePort.WriteAndWaitForAckAsync(msg).ConfigureAwait(false);
        }

        public static ServicePortAttribute Get(this eModuleId moduleId, string attributeId)
        {
            // The module is looked up by its enum name through ToString().
            return ServicePortAttribute.Get(moduleId.ToString(), attributeId);
        }

        /// <summary>
        /// Get the temperature reading.
        /// </summary>
        /// <returns></returns>
        public static async Task<double> GetTemperatureAsync(this GS01Base gs01)
        {
            if (gs01 == null)
            {
                throw new ArgumentNullException(nameof(gs01));
            }
            double resultInCelsius;
            // The null test fails only when LastSensorOutput is null. A NaN reading also falls
            // back to reading the battery info attribute.
            if (gs01.LastSensorOutput?.systemp_C!= null && !Double.IsNaN(gs01.LastSensorOutput.systemp_C))
            {
                resultInCelsius = gs01.LastSensorOutput.systemp_C;
            }
            else
            {
                ServicePortMessage msg = await gs01.ReadAttributeAsync("SERVICEPORT_ATTRID_BATTERY_INFO");

                if (!msg.ParsedPayload.ContainsKey("temperature"))
                {
                    throw new ServicePortException($"response to SERVICEPORT_ATTRID_BATTERY_INFO does not contain 'temperature' key, response was {msg}");
                }
                var v = msg.ParsedPayload["temperature"] as int16_t;
                if (v == null)
                {
                    throw new ServicePortException(
                            $"response to SERVICEPORT_ATTRID_BATTERY_INFO contains 'temperature' key, but it was not an int16_t, response was {msg}");
                }
                // Each raw count is 0.125 °C, so a raw value of 200 gives 25.0 °C.
                resultInCelsius = ((double)v.Value) * 0.125;
            }
            gs01.Log.LogDebug($"GS01 temperature is {resultInCelsius:F1}C");
            return resultInCelsius;
        }

        public static IEnumerable<ServicePortAttribute> GetAllSensorAttributes(this GS01Base gs01)
        {
            return ServicePortAttributeRegistry.GetRegistry(gs01).SubsystemAttributes("sensor");
        }
    }
}
