// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetAutoDxtData : CommandModeMessage
    {
        public SetAutoDxtData(DataCollectionMode dataCollectionMode)
        {
            Values["DataCollectionMode"] = dataCollectionMode;
        }
    }
}
