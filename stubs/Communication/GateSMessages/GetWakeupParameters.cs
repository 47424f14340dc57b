// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using System;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetWakeupParameters : CommandModeMessage
    {
        public DateTime StartTime { get; private set; }

        public TimeSpan Interval { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            StartTime = (DateTime)settings["WakeupStartTime"];
            Interval = (TimeSpan)settings["WakeupInterval"];
        }
    }
}
