using System.Configuration;
using System.Net;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The access point settings of the universal SIM card, read from the application settings.
    /// </summary>
    public class UniversalSimCardAPNSettings
    {
        public string Address { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public IPAddress Dns1 { get; private set; }
        public IPAddress Dns2 { get; private set; }

        public UniversalSimCardAPNSettings()
        {
            Address = ConfigurationManager.AppSettings["ApnAddress"];
            Username = ConfigurationManager.AppSettings["ApnUsername"];
            Password = ConfigurationManager.AppSettings["ApnPassword"];
            // A missing or unparsable DNS entry leaves the address null.
            IPAddress dns;
            Dns1 = IPAddress.TryParse(ConfigurationManager.AppSettings["ApnDns1"], out dns) ? dns : null;
            Dns2 = IPAddress.TryParse(ConfigurationManager.AppSettings["ApnDns2"], out dns) ? dns : null;
        }
    }
}
