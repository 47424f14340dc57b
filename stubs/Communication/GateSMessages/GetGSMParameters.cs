// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using System.Net;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetGSMParameters : CommandModeMessage
    {
        public string Address { get; private set; }

        public IPAddress Dns1 { get; private set; }

        public IPAddress Dns2 { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            Address = (string)settings["ApnAddress"];
            Dns1 = (IPAddress)settings["ApnDns1"];
            Dns2 = (IPAddress)settings["ApnDns2"];
        }
    }
}
