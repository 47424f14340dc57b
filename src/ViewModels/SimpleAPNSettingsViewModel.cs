/*
 * Backs a wizard step that shows and edits the APN, credentials and two DNS servers of a device's
 * GSM connection. On construction it loads a country, provider and APN catalogue from
 * serviceproviders.xml. A single PropertyChanged handler passes each selection down the chain
 * Countries, SelectedCountry, SelectedProvider, SelectedApn, ending in SetApnFields, which copies
 * the chosen APN into the editable fields. ActivateAsync reads the device's current values with
 * GetGSMParameters, and CommitAsync writes the edited ones with SetGSMParameters only when Change
 * is set. The three enable flags are derived from Change, AutomaticAPN and ManualMode, and the
 * handler re-announces them whenever those flags change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;


namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class SimpleAPNSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field for Change, which gates validation, commit and which set of values
        /// GetPropertiesOverview reports; ActivateAsync clears it on every activation.
        /// </summary>
        private bool change;
        public override string Header
        {
            get
            {
                return "APN settings";
            }
        }

        public bool Change
        {
            get
            {
                return change;
            }
            set
            {
                // Every setter here raises PropertyChanged only when the value differs, so
                // assigning the current value, or the same object for the selections, does not
                // restart the cascade in the constructor's handler.
                if (value != change)
                { 
                    change = value; 
                    OnPropertyChanged(() => Change);
                }
            }
        }
        
        // checkbox
        private bool automaticApn;
        public bool AutomaticAPN
        {
            get
            {
                return automaticApn;
            }
            set
            {
                if (value != automaticApn)
                { 
                    automaticApn = value; 
                    OnPropertyChanged(() => AutomaticAPN);
                }
            }
        }
        
        private bool manualMode;
        public bool ManualMode
        {
            get
            {
                return manualMode;
            }
            set
            {
                if (value != manualMode)
                { 
                    manualMode = value; 
                    OnPropertyChanged(() => ManualMode);
                }
            }
        }

        // for enabling/disabling
        public bool ManualModeEnabled { get {return Change && !AutomaticAPN; } }
        /// <summary>
        /// The catalogue can be used only with Change set and both AutomaticAPN and ManualMode off.
        /// Example: Change true, AutomaticAPN false, ManualMode true makes ManualModeEnabled and
        /// ApnFieldsEnabled true but this false. These computed flags have no setters, so the
        /// handler must raise their notifications itself.
        /// </summary>
        public bool SimpleApnSelectionEnabled { get {return Change && !AutomaticAPN && !ManualMode; } }

        // for enabling/disabling
        public bool ApnFieldsEnabled
        {
            get
            { 
                return Change && !AutomaticAPN && ManualMode;
            }
        }
        private string address = string.Empty;
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                if (value != address)
                { 
                    address = value; 
                    OnPropertyChanged(() => Address);
                }
            }
        }
        
        /// <summary>
        /// The Current values hold what the device reported in ActivateAsync, while Address, Dns1
        /// and Dns2 hold the edited values that CommitAsync sends.
        /// </summary>
        private string currentAddress = string.Empty;
        public string CurrentAddress
        {
            get
            {
                return currentAddress;
            }
            set
            {
                if (value != currentAddress)
                { 
                    currentAddress = value; 
                    OnPropertyChanged(() => CurrentAddress);
                }
            }
        }

        private string username = string.Empty;
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                if (value != username)
                { 
                    username = value; 
                    OnPropertyChanged(() => Username);
                }
            }
        }

        private string password = string.Empty;
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (value != password)
                { 
                    password = value; 
                    OnPropertyChanged(() => Password);
                }
            }
        }
        
        private string dns1 = "0.0.0.0";
        public string Dns1
        {
            get
            {
                return dns1;
            }
            set
            {
                if (value != dns1)
                { 
                    dns1 = value; 
                    OnPropertyChanged(() => Dns1);
                }
            }
        }
        
        private string dns2 = "0.0.0.0";
        public string Dns2
        {
            get
            {
                return dns2;
            }
            set
            {
                if (value != dns2)
                { 
                    dns2 = value; 
                    OnPropertyChanged(() => Dns2);
                }
            }
        }

        private string currentDns1 = "0.0.0.0";
        public string CurrentDns1
        {
            get
            {
                return currentDns1;
            }
            set
            {
                if (value != currentDns1)
                { 
                    currentDns1 = value; 
                    OnPropertyChanged(() => CurrentDns1);
                }
            }
        }
        
        private string currentDns2 = "0.0.0.0";
        public string CurrentDns2
        {
            get
            {
                return currentDns2;
            }
            set
            {
                if (value != currentDns2)
                { 
                    currentDns2 = value; 
                    OnPropertyChanged(() => CurrentDns2);
                }
            }
        }
        
        // doesn't change the device only for information
        private string plan = string.Empty;
        public string Plan
        {
            get
            {
                return plan;
            }
            set
            {
                if (value != plan)
                { 
                    plan = value; 
                    OnPropertyChanged(() => Plan);
                }
            }
        }
        
        // doesn't change the device only for information
        private string usage = string.Empty;
        public string Usage
        {
            get
            {
                return usage;
            }
            set
            {
                if (value != usage)
                { 
                    usage = value; 
                    OnPropertyChanged(() => Usage);
                }
            }
        }

        // countries list populated from xml file
        private country[] countries = new country[0];
        /// <summary>
        /// The setter compares by reference, so a new array with the same contents still restarts
        /// the selection cascade, and a null from the XML replaces the empty default and clears
        /// SelectedCountry.
        /// </summary>
        public country[] Countries
        {
            get
            {
                return countries;
            }
            private set
            {
                if (value != countries)
                {
                    countries = value;
                    OnPropertyChanged(() => Countries);
                }
            }
        }

        // selected country
        private country selectedCountry;
        public country SelectedCountry
        {
            get
            {
                return selectedCountry;
            }
            set
            {
                if (value != selectedCountry)
                {
                    selectedCountry = value;
                    OnPropertyChanged(() => SelectedCountry);
                }
            }
        }
        // selected provider
        private provider selectedProvider;
        public provider SelectedProvider
        {
            get
            {
                return selectedProvider;
            }
            set
            {
                if (value != selectedProvider)
                {
                    selectedProvider = value;
                    OnPropertyChanged(() => SelectedProvider);
                }
            }
        }
        // selected apn
        private apn selectedApn;
        public apn SelectedApn
        {
            get
            {
                return selectedApn;
            }
            set
            {
                if (value != selectedApn)
                {
                    selectedApn = value;
                    OnPropertyChanged(() => SelectedApn);
                }
            }
        }
        

        /// <summary>
        /// Validations are registered and the handler attached before the catalogue loads, so the
        /// Countries assignment already runs the whole cascade and fills the fields from the first
        /// APN.
        /// </summary>
        public SimpleAPNSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            RegisterValidations();

            PropertyChanged += (sender, args) =>
                {
                    // The case labels must match the raised property names exactly; a renamed
                    // property would silently stop its case from running.
                    switch (args.PropertyName)
                    {
                        // Change alone alters no field values; it only re-announces the three
                        // derived enable flags.
                        case "Change":
                            // enable/disable
                            OnPropertyChanged(() => SimpleApnSelectionEnabled);
                            OnPropertyChanged(() => ManualModeEnabled);
                            OnPropertyChanged(() => ApnFieldsEnabled);
                            break;

                        case "AutomaticAPN":
                            // Turning automatic on leaves the APN fields reset; turning it off
                            // refills them from SelectedApn unless ManualMode is on, because
                            // SetApnFields copies only when both flags are off.
                            SetApnFields();
                            
                            // enable/disable
                            OnPropertyChanged(() => SimpleApnSelectionEnabled);
                            OnPropertyChanged(() => ManualModeEnabled);
                            OnPropertyChanged(() => ApnFieldsEnabled);
                            break;

                        case "ManualMode":
                            // Leaving manual mode re-applies the catalogue selection, overwriting
                            // values that were typed or read from the device. Entering it clears
                            // only the informational Plan and Usage and keeps address and DNS for
                            // editing. ManualModeEnabled does not depend on ManualMode, so it is
                            // not re-announced here.
                            if (ManualMode == false)
                            {
                                SetApnFields();                                
                            }
                            else
                            {
                                Plan = string.Empty;
                                Usage = string.Empty;
                            }
                            
                            // enable/disable
                            OnPropertyChanged(() => SimpleApnSelectionEnabled);
                            OnPropertyChanged(() => ApnFieldsEnabled);
                            break;
                            
                        case "Countries":
                            // Each level picks its first entry, so a new catalogue resolves to the
                            // first country, its first provider and that provider's first GSM APN.
                            // An empty or null level sets the next selection to null, which
                            // carries down to the fields and leaves them reset.
                            if (Countries != null && Countries.Length > 0)
                                SelectedCountry = Countries[0];
                            else
                                SelectedCountry = null;
                            break;

                        case "SelectedCountry":
                            if (SelectedCountry != null && SelectedCountry.provider != null && SelectedCountry.provider.Length > 0)
                                SelectedProvider = SelectedCountry.provider[0];
                            else
                                SelectedProvider = null;
                            break;

                        case "SelectedProvider":
                            if (selectedProvider != null && SelectedProvider.gsm != null && SelectedProvider.gsm.apn != null && SelectedProvider.gsm.apn.Length > 0)
                                SelectedApn = SelectedProvider.gsm.apn[0];
                            else
                                SelectedApn = null;
                            break;

                        case "SelectedApn":
                            SetApnFields();
                            break;
                    }
                };
            // A missing file, a parse failure or a null deserialization result all end in the
            // catch, leaving Countries as the empty default so every selection stays null.
            try
            {
                var settings = new XmlReaderSettings();
                // DTD parsing must be enabled for DTD validation to run; validation problems are
                // only logged as warnings by the handler and do not stop deserialization.
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.ValidationType = ValidationType.DTD;
                settings.ValidationEventHandler += (sender, args) =>log.Warn("Validation off the service provider failed",args.Exception);
                using (var reader = XmlReader.Create("serviceproviders.xml", settings))
                {
                    // The as cast yields null if the root is not serviceproviders, and reading
                    // sp.country then throws into the catch below.
                    var sp = new XmlSerializer(typeof(serviceproviders)).Deserialize(reader) as serviceproviders;
                    Countries = sp.country;
                }
            }
            catch(Exception ex)
            {
                log.Fatal("Validation off the service provider failed",ex);
            }
        }       

        private void RegisterValidations()
        {
            // dns1
            AddValidationFor(() => Dns1)
                .When(() =>
                    {
                        return Change && (Dns1 != null) && ((Dns1.Count(x => (x == '.')) != 3) || (!IPAddress.TryParse(Dns1, out _)));
                    })
                .Show("Should be a valid IPv4 address (e.g. 0.0.0.0)");
            //dns2
            AddValidationFor(()=>Dns2)
            .When(()=>
                {
                        return Change && (Dns2 != null) && ((Dns2.Count(x => (x == '.')) != 3) || (!IPAddress.TryParse(Dns2, out _)));
                })
           .Show("Should be a valid IPv4 address (e.g. 0.0.0.0)");
        }

        /// <summary>
        /// Starts from a reset, so the fields end up either at defaults or at the selected APN's
        /// values, never mixing two APNs. Copying needs a selected APN with both AutomaticAPN and
        /// ManualMode off, read from the backing fields.
        /// </summary>
        private void SetApnFields()
        {
                ResetApnFields();
                if (SelectedApn != null)
                {
                    if (!automaticApn && !manualMode)
                        {
                        Address = SelectedApn.value;
                        Username = SelectedApn.username;
                        Password = SelectedApn.password;
                        if( SelectedApn.dns !=null)
                        {
                         Dns1 = (SelectedApn.dns.Length > 0) ? SelectedApn.dns[0] : "0.0.0.0";
                         Dns2 = (SelectedApn.dns.Length > 1) ? SelectedApn.dns[1] : "0.0.0.0";
                         if(SelectedApn.plan !=null && SelectedApn.plan.Length>0)
                             {
                             Plan = SelectedApn.plan[0].type.ToString();

                            }
                        }
                        // Usage and Plan take the type of the first entry only and are shown for
                        // information; CommitAsync never sends them.
                        if((SelectedApn.usage !=null) && (SelectedApn.usage.Length>0))
                            {
                            Usage = SelectedApn.usage[0].type.ToString();
                        }
                        if((SelectedApn.plan !=null) && (SelectedApn.plan.Length>0))
                        {
                            Plan = SelectedApn.plan[0].type.ToString();
                        }
                        
                        

                    }
                
            }
        }

        /// <summary>
        /// Each assignment raises its own change notification, so bound fields update one by one.
        /// </summary>
        private void ResetApnFields()
        {
            Address = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            Dns1 = "0.0.0.0";
            Dns2 = "0.0.0.0";
            Plan = string.Empty;
            Usage = string.Empty;
        }
        protected override async Task ActivateAsync()
        {
            await base.ActivateAsync();
            // reset change flag; otherwise, changing the properties below, will
            // trigger a change or configuration value, which is not what we want 
            // here (obviously);
            Change = false;

            var getGsmMessage = new GetGSMParameters();
            try
            {
                await getGsmMessage.ExecuteAsync(MainViewModel.GateS);

                // Any status other than NoError becomes an exception, so the catch logs it and the
                // device values are not applied.
                if (getGsmMessage.ResponseStatus != ResponseStatus.NoError)
                {
                    throw new Exception("Unable to read");
                }
                
                // Clearing first keeps username, password, plan and usage from an earlier
                // catalogue selection out of the fields, since only address and DNS are taken from
                // the device reply.
                ResetApnFields();
                // for those who is interested
                CurrentAddress = Address = getGsmMessage.Address;
                CurrentDns1 = Dns1 = getGsmMessage.Dns1.ToString();
                // Both the Current snapshot and the editable copy receive the device values, so
                // GetPropertiesOverview can report device state while Change is false. If
                // ManualMode then flips from true to false, the handler runs SetApnFields and
                // replaces these values with the catalogue selection.
                CurrentDns2 = Dns2 = getGsmMessage.Dns2.ToString();

                // if the device already holds settings, enter manual mode so they can be edited directly;
                // an unset DNS reads as 0.0.0.0
                ManualMode = !(string.IsNullOrEmpty(CurrentAddress) && Dns1 == "0.0.0.0" && Dns2 == "0.0.0.0");
            }
            catch (Exception ex)
            {
                log.Error("Error in activating GSMSettings", ex);
            }
            finally
            {
                // IsBusy is cleared whether the read succeeds or fails.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true without contacting the device when Change is off, true after a successful
        /// write, and false on any failure; failures are logged, not rethrown.
        /// </summary>
        public override async Task<bool> CommitAsync()
        {
            if (!Change)
                return true;
            IsBusy = true;
            try
            {
                // Parse throws on text that is not an address, and the catch turns that into
                // false; the validation rules flag such text while Change is set, but this method
                // does not consult them.
                var dns1 = IPAddress.Parse(this.dns1);
                var dns2 = IPAddress.Parse(this.dns2);

                // Null strings become empty, so the message always carries non-null address and
                // credentials.
                var msg = new SetGSMParameters(Address ?? string.Empty, Username ?? string.Empty,
                                               Password ?? string.Empty, dns1, dns2);
                await msg.ExecuteAsync(MainViewModel.GateS);

                if (msg.ResponseStatus != ResponseStatus.NoError)
                {
                    throw new Exception("Unable to write");
                } 
                return true;
           }
            catch (Exception ex)
            {
                log.Error("Error in committing GSMSettings", ex);
                return false;  
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// With Change set it lists the values CommitAsync would send, username and password
        /// included. Otherwise it lists only the device values captured in ActivateAsync, which
        /// holds just address and DNS. Each key is added once per call, so Add never meets a
        /// duplicate.
        /// </summary>
        public override Dictionary<string, string> GetPropertiesOverview()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (Change)
            {
                dictionary.Add("Changed", "True");
                dictionary.Add("Address", Address);
                dictionary.Add("Username", Username);
                dictionary.Add("Password", Password);
                dictionary.Add("Dns1", Dns1);
                dictionary.Add("Dns2", Dns2);
            }
            else
            {
                dictionary.Add("Changed", "False");
                dictionary.Add("CurrentAddress", CurrentAddress);
                dictionary.Add("CurrentDns1", CurrentDns1);
                dictionary.Add("CurrentDns2", CurrentDns2);
            }
            return dictionary;
        }
    }
}
