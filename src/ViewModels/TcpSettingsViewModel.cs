/*
 * Wizard step for the daemon address and port. The constructor registers validation for both
 * fields and seeds them from the application settings. ActivateAsync then replaces them with the
 * values read from the connected device. CommitAsync writes them back and returns whether the
 * write succeeded. Both device calls set IsBusy while they run, and the wizard ignores Next and
 * Previous while it is set.
 */
using log4net;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class TcpSettingsViewModel : Step
    {                /// <summary>
                     /// Shared variable for containing log4net.
                     /// </summary>
        private readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public TcpSettingsViewModel(MainViewModel mvm) : base(mvm)
        {
            // These rules feed HasErrors, which the Next command checks before it enables, so an
            // empty Address blocks advancing.
            this.AddValidationFor(() => Address)
               .When(() => string.IsNullOrEmpty(Address))
               .Show("Cannot be null or empty");

            // For example, a Port of 0 matches this rule and shows the message.
            this.AddValidationFor(() => Port)
                .When(() => Port <= 0)
                .Show("Cannot be negative or 0");

            Address = ConfigurationManager.AppSettings["DaemonAddress"];
            ushort port = 0;
            // If DaemonPort is missing or is not a valid ushort (for example "70000", which is
            // above 65535), Port keeps no value.
            if (ushort.TryParse(ConfigurationManager.AppSettings["DaemonPort"], out port))
            {
                Port = port;
            }
        }

        public override string Header
        {
            get
            {
                return "Daemon settings";
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                if (value != address)
                {
                    address = value;
                    OnPropertyChanged("Address");
                }
            }
        }
        private ushort? port;
        public ushort? Port
        {
            get { return port; }
            set
            {
                if (value != port)
                {
                    port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        protected override async Task ActivateAsync()
        {
            IsBusy = true;
            try
            {
                var message = new ALTALIX.Diver.Communication.GateSMessages.GetGPRSParameters();
                await message.ExecuteAsync(MainViewModel.GateS);
                // A non-OK status is raised as an exception so it is logged on the same path as a
                // communication failure. Address and Port then keep their configured values.
                if (message.ResponseStatus != ALTALIX.Diver.Communication.ResponseStatus.OK)
                {
                    throw new Exception("Unable to read");
                }

                Address = message.Host;
                Port = message.Port;
            }
            catch (Exception e)
            {
                log.Error("Error in activating TcpSettings", e);
            }
            finally
            {
                IsBusy = false;
            }
        }


        public override async Task<bool> CommitAsync()
        {
            try
            {
                IsBusy = true;

                // Port.Value throws when Port has no value; the catch below then logs the error
                // and returns false.
                var message = new Communication.GateSMessages.SetGPRSParameters(Address, Port.Value);
                await message.ExecuteAsync(MainViewModel.GateS);
                if (message.ResponseStatus != Communication.ResponseStatus.OK)
                {
                    throw new Exception("Unable to write");
                }
                // MainViewModel moves to the next step only when this returns true.
                return true;
            }
            catch (Exception e)
            {
                log.Error("Error in committing TcpSettings", e);
                // Returning false keeps the wizard on this step.
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override Dictionary<string, string> GetPropertiesOverview()
        {
            var result = new Dictionary<string, string>();
            result.Add("Address", Address);
            result.Add("Port", Port.ToString());
            return result;
        }
    }
}
