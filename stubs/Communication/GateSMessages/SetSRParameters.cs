// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetSRParameters : CommandModeMessage
    {
        public SetSRParameters(ushort networkId)
        {
            Values["NetworkId"] = networkId;
        }

        public SetSRParameters(ushort networkId, byte channel, string oldKey, string newKey)
            : this(networkId)
        {
            Values["Channel"] = channel;
            Values["Key"] = newKey;
        }

        public SetSRParameters(byte wakeupSession, byte commSessionDuration, byte commSlotDuration)
        {
            Values["WakeupSessionDuration"] = wakeupSession;
            Values["CommSessionDuration"] = commSessionDuration;
            Values["CommSlotDuration"] = commSlotDuration;
        }
    }
}
