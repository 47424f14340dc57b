// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetHWSRVersion : CommandModeMessage
    {
        public string SoftwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            SoftwareVersion = (string)settings["SoftwareVersion"];
            HardwareVersion = (string)settings["HardwareVersion"];
        }
    }
}
