/*
 * Runs a blocking CommandModeMessage.Execute call on a thread-pool thread and exposes it as an
 * awaitable Task, so the caller's thread stays free while the device handles the message.
 */
using System;
using System.Threading;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.Devices;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.Utilities
{
    public static class CommandModeMessageExtension
    {
        public static async Task ExecuteAsync(this CommandModeMessage msg, DiverGate diverGate)
        {
            var completion = new TaskCompletionSource<bool>();
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    msg.Execute(diverGate);
                    completion.SetResult(true);
                }
                catch (Exception exception)
                {
                    // An exception from Execute is rethrown at the caller's await instead of being
                    // lost on the worker thread.
                    completion.SetException(exception);
                }
            });
            await completion.Task;
        }
    }
}
