// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetBatteryLevel : CommandModeMessage
    {
        public byte Level { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            Level = (byte)settings["BatteryLevel"];
        }
    }
}
