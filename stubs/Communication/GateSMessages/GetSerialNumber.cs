// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetSerialNumber : CommandModeMessage
    {
        internal override void Apply(Dictionary<string, object> settings)
        {
        }
    }
}
