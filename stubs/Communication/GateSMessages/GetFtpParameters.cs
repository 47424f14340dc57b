// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetFtpParameters : CommandModeMessage
    {
        public string Host { get; private set; }

        public ushort Port { get; private set; }

        public string Path { get; private set; }

        internal override void Apply(Dictionary<string, object> settings)
        {
            Host = (string)settings["FtpHost"];
            Port = (ushort)settings["FtpPort"];
            Path = (string)settings["FtpPath"];
        }
    }
}
