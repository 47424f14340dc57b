// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetGPRSParameters : CommandModeMessage
    {
        private readonly string host;
        private readonly ushort port;

        public SetGPRSParameters(string host, ushort port)
        {
            this.host = host;
            this.port = port;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            settings["GprsHost"] = host;
            settings["GprsPort"] = port;
        }
    }
}
