// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using ALTALIX.Diver.Devices;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    /// <summary>
    /// A command-mode message. It answers success while the gateway's port is open, after reading
    /// or writing the gateway's settings, and the failure value once the port is closed.
    /// </summary>
    public abstract class CommandModeMessage
    {
        public ResponseStatus ResponseStatus { get; private set; }

        public void Execute(DiverGate diverGate)
        {
            ResponseStatus = ResponseStatus.Failed;
            if (!diverGate.IsOpen)
            {
                return;
            }

            lock (diverGate.Settings)
            {
                Apply(diverGate.Settings);
            }
            ResponseStatus = ResponseStatus.OK;
        }

        internal abstract void Apply(Dictionary<string, object> settings);
    }
}
