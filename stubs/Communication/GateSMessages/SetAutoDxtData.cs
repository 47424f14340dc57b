// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetAutoDxtData : CommandModeMessage
    {
        private readonly DataCollectionMode dataCollectionMode;

        public SetAutoDxtData(DataCollectionMode dataCollectionMode)
        {
            this.dataCollectionMode = dataCollectionMode;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            settings["DataCollectionMode"] = dataCollectionMode;
        }
    }
}
