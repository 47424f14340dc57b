// Stand-in for the maker's device library and the gateway, which can't be had here.
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetFtpParameters : CommandModeMessage
    {
        /// <summary>
        /// A null username and password leave the stored credentials as they are.
        /// </summary>
        public SetFtpParameters(string ftpAddress, ushort ftpPort, string path, string username, string password)
        {
            Values["FtpHost"] = ftpAddress;
            Values["FtpPort"] = ftpPort;
            Values["FtpPath"] = path;
            if (username != null && password != null)
            {
                Values["FtpUsername"] = username;
                Values["FtpPassword"] = password;
            }
        }
    }
}
