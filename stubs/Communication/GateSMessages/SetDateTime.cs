// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using System;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetDateTime : CommandModeMessage
    {
        private readonly DateTime dateTime;

        public SetDateTime(DateTime dateTime)
        {
            this.dateTime = dateTime;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            settings["DateTime"] = dateTime;
        }
    }
}
