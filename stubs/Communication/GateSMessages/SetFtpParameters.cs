// Stand-in for the maker's device library and the gateway, which can't be had here.
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetFtpParameters : CommandModeMessage
    {
        private readonly string ftpAddress;
        private readonly ushort ftpPort;
        private readonly string path;
        private readonly string username;
        private readonly string password;

        /// <summary>
        /// A null username and password leave the stored credentials as they are.
        /// </summary>
        public SetFtpParameters(string ftpAddress, ushort ftpPort, string path, string username, string password)
        {
            this.ftpAddress = ftpAddress;
            this.ftpPort = ftpPort;
            this.path = path;
            this.username = username;
            this.password = password;
        }

        internal override void Apply(Dictionary<string, object> settings)
        {
            settings["FtpHost"] = ftpAddress;
            settings["FtpPort"] = ftpPort;
            settings["FtpPath"] = path;
            if (username != null && password != null)
            {
                settings["FtpUsername"] = username;
                settings["FtpPassword"] = password;
            }
        }
    }
}
