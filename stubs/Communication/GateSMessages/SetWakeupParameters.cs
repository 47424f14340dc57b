// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using System;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetWakeupParameters : CommandModeMessage
    {
        private readonly DateTime startTime;
        private readonly TimeSpan interval;

        public SetWakeupParameters(DateTime startTime, TimeSpan interval)
        {
            this.startTime = startTime;
            this.interval = interval;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            settings["WakeupStartTime"] = startTime;
            settings["WakeupInterval"] = interval;
        }
    }
}
