// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetSRParameters : CommandModeMessage
    {
        /// <summary>
        /// Only the values given to the constructor are written.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SetSRParameters(ushort networkId)
        {
            values["NetworkId"] = networkId;
        }

        public SetSRParameters(ushort networkId, byte channel, string oldKey, string newKey)
            : this(networkId)
        {
            values["Channel"] = channel;
            values["Key"] = newKey;
        }

        public SetSRParameters(byte wakeupSession, byte commSessionDuration, byte commSlotDuration)
        {
            values["WakeupSessionDuration"] = wakeupSession;
            values["CommSessionDuration"] = commSessionDuration;
            values["CommSlotDuration"] = commSlotDuration;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            foreach (var value in values)
            {
                settings[value.Key] = value.Value;
            }
        }
    }
}
