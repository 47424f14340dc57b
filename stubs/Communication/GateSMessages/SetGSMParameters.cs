// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;
using System.Net;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetGSMParameters : CommandModeMessage
    {
        /// <summary>
        /// Only the values given to the constructor are written.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Clears the access point, so the modem picks its own.
        /// </summary>
        public SetGSMParameters()
            : this(string.Empty, string.Empty, string.Empty, IPAddress.Any, IPAddress.Any)
        {
        }

        public SetGSMParameters(ushort pin)
        {
            values["Pin"] = pin;
        }

        public SetGSMParameters(string address, string username, string password, IPAddress dns1, IPAddress dns2)
        {
            values["ApnAddress"] = address;
            values["ApnUsername"] = username;
            values["ApnPassword"] = password;
            values["ApnDns1"] = dns1;
            values["ApnDns2"] = dns2;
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
