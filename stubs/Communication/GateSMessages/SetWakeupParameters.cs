// Stand-in for the maker's device library and the gateway, which can't be had here.
using System;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetWakeupParameters : CommandModeMessage
    {
        public SetWakeupParameters(DateTime startTime, TimeSpan interval)
        {
            Values["WakeupStartTime"] = startTime;
            Values["WakeupInterval"] = interval;
        }
    }
}
