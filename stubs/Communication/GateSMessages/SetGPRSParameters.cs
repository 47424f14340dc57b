// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetGPRSParameters : CommandModeMessage
    {
        public SetGPRSParameters(string host, ushort port)
        {
            Values["GprsHost"] = host;
            Values["GprsPort"] = port;
        }
    }
}
