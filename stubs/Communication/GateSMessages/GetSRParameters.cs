// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetSRParameters : CommandModeMessage
    {
        public ushort NetworkId { get; private set; }

        public byte Channel { get; private set; }

        public byte WakupSessionDuration { get; private set; }

        public byte CommSessionDuration { get; private set; }

        public byte CommSlotDuration { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            NetworkId = (ushort)settings["NetworkId"];
            Channel = (byte)settings["Channel"];
            WakupSessionDuration = (byte)settings["WakeupSessionDuration"];
            CommSessionDuration = (byte)settings["CommSessionDuration"];
            CommSlotDuration = (byte)settings["CommSlotDuration"];
        }
    }
}
