/*
 * A wizard step that reads the device's GSM APN settings, lets the user pick Automatic,
 * UniversalSim or Manual mode, and writes the choice back. ActivateAsync sends GetGSMParameters
 * over MainViewModel.GateS, fills the text fields and infers the mode from the values returned.
 * CommitAsync writes a SetGSMParameters message built from the chosen mode, but only when Change
 * is set. The Change flag and the selected mode also gate the DNS validation rules that are
 * registered in the constructor. IsBusy is raised during each device exchange and always lowered
 * again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class GSMAPNSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts as UniversalSim until ActivateAsync classifies what the device reports; if that
        /// read fails, the mode keeps its previous value.
        /// </summary>
        public APNSettingsMode _selectedApnSettingsMode = APNSettingsMode.UniversalSim;

        /// <summary>
        /// One fixed preset, used both to recognise universal SIM values read from the device and
        /// as the values written when UniversalSim is selected.
        /// </summary>
        private readonly UniversalSimCardAPNSettings _universalSimCardAPNSettings =
            new UniversalSimCardAPNSettings();

        private string address = string.Empty;

        private bool change;

        private string dns1 = string.Empty;

        private string dns2 = string.Empty;

        private string password = string.Empty;

        private string username = string.Empty;

        public GSMAPNSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            // IsManualMode is computed and has no setter of its own, so a change notice is raised
            // for it whenever the mode changes.
            PropertyChanged += (sender, args) =>
                               {
                                   if (args.PropertyName == "SelectedApnSettingsMode")
                                   {
                                       OnPropertyChanged(() => IsManualMode);
                                   }
                               };

            // A DNS error is reported only when Change is set and the mode is Manual, so values
            // that are hidden or not being changed never block the step.
            AddValidationFor(() => Dns1)
                .When(() => Change && SelectedApnSettingsMode == APNSettingsMode.Manual && IpAddressNotValid(Dns1))
                .Show("Not an IP address");

            AddValidationFor(() => Dns2)
                .When(() => Change && SelectedApnSettingsMode == APNSettingsMode.Manual && IpAddressNotValid(Dns2))
                .Show("Not an IP address");
        }

        public override string Header
        {
            get { return "GSM APN settings"; }
        }

        /// <summary>
        /// Acts as the gate for both validation and CommitAsync: while false, nothing is checked
        /// and nothing is written.
        /// </summary>
        public bool Change
        {
            get { return change; }
            set
            {
                if (value != change)
                {
                    change = value;
                    OnPropertyChanged(() => Change);
                }
            }
        }

        public APNSettingsMode SelectedApnSettingsMode
        {
            get { return _selectedApnSettingsMode; }
            set
            {
                if (value != _selectedApnSettingsMode)
                {
                    _selectedApnSettingsMode = value;
                    OnPropertyChanged(() => SelectedApnSettingsMode);
                }
            }
        }

        public bool IsManualMode
        {
            get { return SelectedApnSettingsMode == APNSettingsMode.Manual; }
        }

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

        public string Username
        {
            get { return username; }
            set
            {
                if (value != username)
                {
                    username = value;
                    OnPropertyChanged("Username");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string Dns1
        {
            get { return dns1; }
            set
            {
                if (value != dns1)
                {
                    dns1 = value;
                    OnPropertyChanged("Dns1");
                }
            }
        }

        public string Dns2
        {
            get { return dns2; }
            set
            {
                if (value != dns2)
                {
                    dns2 = value;
                    OnPropertyChanged("Dns2");
                }
            }
        }

        /// <summary>
        /// Resets Change and clears every text field before reading, so a failed read leaves empty
        /// fields rather than values from an earlier activation.
        /// </summary>
        protected override async Task ActivateAsync()
        {
            await base.ActivateAsync();

            Change = false;
            IsBusy = true;

            Address = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            Dns1 = string.Empty;
            Dns2 = string.Empty;

            var gsmParameters = new GetGSMParameters();
            try
            {
                await gsmParameters.ExecuteAsync(MainViewModel.GateS);
                if (gsmParameters.ResponseStatus != ResponseStatus.Ok)
                {
                    // Turns a non-Ok reply into an exception so it takes the same logging path as
                    // a transport failure.
                    throw new Exception("Unable to read");
                }

                Address = gsmParameters.Address;
                Dns1 = gsmParameters.Dns1.ToString();
                Dns2 = gsmParameters.Dns2.ToString();

                // The checks run in this order: all values unset (an unset DNS reads as 0.0.0.0)
                // means Automatic, an exact match with the universal SIM settings means
                // UniversalSim, and anything else is treated as Manual.
                if (string.IsNullOrEmpty(Address) && Dns1 == "0.0.0.0" && Dns2 == "0.0.0.0")
                {
                    SelectedApnSettingsMode = APNSettingsMode.Automatic;
                }
                else if (_universalSimCardAPNSettings.Address.Equals(gsmParameters.Address, StringComparison.OrdinalIgnoreCase) &&
                         _universalSimCardAPNSettings.Dns1.Equals(gsmParameters.Dns1) &&
                         _universalSimCardAPNSettings.Dns2.Equals(gsmParameters.Dns2))
                {
                    SelectedApnSettingsMode = APNSettingsMode.UniversalSim;
                }
                else
                {
                    SelectedApnSettingsMode = APNSettingsMode.Manual;
                }
            }
            catch (Exception exception)
            {
                log.Error("Error in activating GSMSettings", exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true without contacting the device when Change is false; a false result means no
        /// message was built, or the write failed or was rejected.
        /// </summary>
        public override async Task<bool> CommitAsync()
        {
            if (!Change)
                return true;

            IsBusy = true;

            try
            {
                SetGSMParameters parameters = null;
                switch (SelectedApnSettingsMode)
                {
                    case APNSettingsMode.Automatic:
                        // Automatic mode sends the message built by the parameterless constructor,
                        // with no address, credentials or DNS values supplied.
                        parameters = new SetGSMParameters();
                        break;
                    case APNSettingsMode.UniversalSim:
                        parameters = new SetGSMParameters(
                            _universalSimCardAPNSettings.Address,
                            _universalSimCardAPNSettings.Username,
                            _universalSimCardAPNSettings.Password,
                            _universalSimCardAPNSettings.Dns1,
                            _universalSimCardAPNSettings.Dns2);
                        break;
                    case APNSettingsMode.Manual:
                        // IPAddress.TryParse overwrites this starting value and sets it to null on
                        // failure, so an empty or malformed entry ends up as 0.0.0.0. For example,
                        // "8.8.8" fails to parse and is sent as 0.0.0.0.
                        var dns1Address = new IPAddress(0);
                        IPAddress.TryParse(Dns1, out dns1Address);
                        if (dns1Address == null)
                            dns1Address = IPAddress.Parse("0.0.0.0");
                        var dns2Address = new IPAddress(0);
                        IPAddress.TryParse(Dns2, out dns2Address);
                        if (dns2Address == null)
                            dns2Address = IPAddress.Parse("0.0.0.0");
                        // Null strings are sent as empty strings, so the message always receives
                        // non-null address, username and password values.
                        parameters = new SetGSMParameters(Address ?? string.Empty, Username ?? string.Empty, Password ?? string.Empty,
                                                          dns1Address, dns2Address);
                        break;
                    default:
                        break;
                }

                // Reached only when the mode is not one of the three handled cases; no message is
                // sent and the commit reports failure.
                if (parameters == null)
                    return false;

                await parameters.ExecuteAsync(MainViewModel.GateS);
                
                if (parameters.ResponseStatus != ResponseStatus.Ok)
                {
                    throw new Exception("Unable to write");
                }
                
                return true;
            }
            catch (Exception exception)
            {
                log.Error("Error in committing GSMSettings", exception);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Always includes the mode. The address, username, password and DNS entries are added only
        /// in Manual mode, because the other modes take their values from the device or from the
        /// fixed preset.
        /// </summary>
        public override Dictionary<string, string> GetPropertiesOverview()
        {
            var overviewProperties = new Dictionary<string, string>
                                     {
                                         {"SelectedAPNSettingsMode", SelectedApnSettingsMode.ToString()}
                                     };

            if (SelectedApnSettingsMode == APNSettingsMode.Manual)
            {
                overviewProperties.Add("Address", Address);
                overviewProperties.Add("Username", Username);
                overviewProperties.Add("Password", Password);
                overviewProperties.Add("Dns1", Dns1);
                overviewProperties.Add("Dns2", Dns2);
            }

            return overviewProperties;
        }

        private bool IpAddressNotValid(string inIPaddress)
        {
            if (string.IsNullOrEmpty(inIPaddress))
            {
                return false;
            }

            var splitIpAddress = inIPaddress.Split('.');
            if (splitIpAddress.Length != 4) return true;

            for (var i = 0; i < splitIpAddress.Length; ++i)
            {
                if (!byte.TryParse(splitIpAddress[i], out _))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
