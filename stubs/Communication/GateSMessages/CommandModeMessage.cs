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
        /// <summary>
        /// The settings that a Set message writes, by name.
        /// </summary>
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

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

        /// <summary>
        /// Stores the values; a Get message reads the settings instead.
        /// </summary>
        internal virtual void Apply(Dictionary<string, object> settings)
        {
            foreach (var value in Values)
            {
                settings[value.Key] = value.Value;
            }
        }
    }
}
