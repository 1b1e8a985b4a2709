/*
 * Sends text commands over a service port and collects the text the device sends back.
 * WriteCommandAndGetResponseAsync passes the write to WaitForCmdPromptAsync as its trigger. That
 * method reads until the accumulated text contains the WGD> prompt, and the caller then strips the
 * echo and the prompts from the result. Both ReadStringAsync overloads end up in the second one,
 * which appends each TextReceived chunk to one string and tests the condition against the whole
 * string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using common.Utilities;
using static System.Linq.Enumerable;
using static System.String;

namespace common.ServicePort
{
    public static class ServicePortCliExtensions
    {
        /// <summary>
        /// Both prompt forms are stripped from responses, but the wait ends only on "WGD&gt;".
        /// </summary>
        internal static readonly string[] GS01Prompts = {"cmd> ",  "WGD> "};

        public static void WriteCommand(this IServicePort servicePort, string cmd)
        {
            servicePort.Logger?.LogDebug("WR: {0}", cmd);
            // Environment.NewLine is appended, so the line ending sent depends on the host
            // platform.
            servicePort.Write(cmd + Environment.NewLine);
        }

        public static async Task<string> WriteCommandAndGetResponseAsync(this IServicePort servicePort, string cmd, CancellationToken token)
        {
            // The write is passed to the wait helper as its trigger task rather than being
            // performed beforehand.
            var response = await servicePort.WaitForCmdPromptAsync(token, () =>
                                                                        {
                                                                            return Task.Run(() =>
                                                                                            servicePort.WriteCommand(cmd), token);
                                                                        }).ConfigureAwait(false);
            // Example: for command "ver", the text "ver\r\nv1.2\r\nWGD> " loses the command, then
            // the prompt with its trailing space, then the carriage returns. That leaves
            // "\nv1.2\n", and trimming the outer newlines gives "v1.2". Every occurrence of the
            // command text is removed, including occurrences inside the output.
            return GS01Prompts.Aggregate(response.Replace(cmd, ""),
                                         (current, prompt) => current.Replace(prompt, ""))
                .Replace(cmd, "")
                .Replace("\r", "")
                .TrimStart('\n')
                .TrimEnd('\n');
        }

        public static async Task<string> WaitForCmdPromptAsync(this IServicePort servicePort, CancellationToken token, Func<Task> taskThatTriggersCmdPrompt)
        {
            return await
                servicePort.ReadStringAsync(taskThatTriggersCmdPrompt, token, newData => newData.Contains("WGD>"),
                                        "a text response that contains a prompt");
        }

        public static async Task<string> ReadStringAsync(this IServicePort servicePort, Action actionThatTriggersEvent, CancellationToken token, Func<string,bool> condition = null, string conditionMsg = null, bool quiet = false)
        {
            return await
                servicePort.ReadStringAsync(() => actionThatTriggersEvent.RunAsync(token), token, condition,
                                            conditionMsg, quiet);
        }

        public static async Task<string> ReadStringAsync(this IServicePort servicePort,
                                                         Func<Task> taskThatTriggersEvent, CancellationToken token,
                                                         Func<string, bool> condition = null, string conditionMsg = null, bool quiet = false)
        {
            var data = "";
            // quiet passes a null logger so that the wait does not log.
            var logger = quiet ? null : servicePort.Logger;
            await WaitForEventExtensionMethods.WaitForEventAsync<SerialTextReceivedEventArgs>((handler => servicePort.TextReceived += handler), (handler => servicePort.TextReceived -= handler), logger, token, taskThatTriggersEvent, "TextReceived",
                                                        args =>
                                                            {
                                                                // The condition sees all text received so far, so a
                                                                // prompt split across two events is still found.
                                                                // With no condition, the first event ends the wait.
                                                                data += args.NewData;
                                                                return condition?.Invoke(data) ?? true;
                                                            },
                                                        conditionMsg);

            // The returned text includes the part that satisfied the condition.
            return data;
        }
    }
}
