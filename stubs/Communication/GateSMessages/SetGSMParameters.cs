// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Net;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetGSMParameters : CommandModeMessage
    {
        /// <summary>
        /// Clears the access point, so the modem picks its own.
        /// </summary>
        public SetGSMParameters()
            : this(string.Empty, string.Empty, string.Empty, IPAddress.Any, IPAddress.Any)
        {
        }

        public SetGSMParameters(ushort pin)
        {
            Values["Pin"] = pin;
        }

        public SetGSMParameters(string address, string username, string password, IPAddress dns1, IPAddress dns2)
        {
            Values["ApnAddress"] = address;
            Values["ApnUsername"] = username;
            Values["ApnPassword"] = password;
            Values["ApnDns1"] = dns1;
            Values["ApnDns2"] = dns2;
        }
    }
}
