// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetGPRSParameters : CommandModeMessage
    {
        public string Host { get; private set; }

        public ushort Port { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            Host = (string)settings["GprsHost"];
            Port = (ushort)settings["GprsPort"];
        }
    }
}
