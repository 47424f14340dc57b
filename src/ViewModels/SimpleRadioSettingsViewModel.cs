/*
 * A settings step for the device's radio timing and its GSM data connection. The constructor reads
 * the slot, session and wakeup durations, the collection mode and two DNS addresses from app
 * settings, and fails if any of the first four will not parse. Activation reads the device's total
 * session duration back and turns it into a DXT count. Committing sends three messages in turn
 * (APN and DNS, the radio durations, then the collection mode) and stops at the first reply that
 * is not an ACK.
 */
using Diver.Gate_S.Configurator;
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class SimpleRadioSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Number of DXTs sharing the communication session; the total sent to the device is this
        /// times commSession.
        /// </summary>
        private byte numberOfDXTs = 1;

        /// <summary>
        /// These initial values never survive construction, because the constructor either
        /// overwrites each one with a parsed value or throws.
        /// </summary>
        byte wakeupSession = 29;
        byte commSession = 30;
        byte commSlot = 30;
        DataCollectionMode dataCollectionMode = DataCollectionMode.half_hourly;

        /// <summary>
        /// A missing key gives null, which is passed unchanged to SetGSMParameters and into the
        /// overview dictionary.
        /// </summary>
        private string ApnAddress = System.Configuration.ConfigurationManager.AppSettings["ApnAddress"];
        private string ApnUsername = System.Configuration.ConfigurationManager.AppSettings["ApnUsername"];
        private string ApnPassword = System.Configuration.ConfigurationManager.AppSettings["ApnPassword"];
        /// <summary>
        /// Stays null unless the constructor parses a valid address; the overview shows null as an
        /// empty string.
        /// </summary>
        private IPAddress Dns1 = null;
        private IPAddress Dns2 = null;

        public override string Header
        {
            get { return "Radio settings"; }
        }

        public byte NumberOfDXTs
        {
            get { return numberOfDXTs; }
            set
            {
                if (value != numberOfDXTs)
                {
                    numberOfDXTs = value;
                    OnPropertyChanged(() => NumberOfDXTs);
                }
            }
        }

        public SimpleRadioSettingsViewModel(MainViewModel mvm) : base(mvm)
        {
            // 17 is the upper limit here; with a per-DXT session of 15, for example, 17 * 15 = 255
            // is the largest total that still fits the byte sent in CommitAsync. A longer session
            // from the config lowers the limit, so the total never wraps.
            AddValidationFor(() => NumberOfDXTs).When(() => (NumberOfDXTs < 1) || (NumberOfDXTs > 17)).Show("Should be between 1 and 17");
            // The product is computed as an int, so it cannot wrap during the check, and the
            // lambda reads commSession when the rule is evaluated rather than the initial 30. With
            // a session of 30, 8 DXTs give 240 and pass, while 9 give 270 and fail.
            AddValidationFor(() => NumberOfDXTs).When(() => NumberOfDXTs * commSession > 255).Show("Too many for the session per DXT (at most 255 seconds in all)");

            // A missing key, or text outside 0 to 255, makes TryParse fail, so the view model
            // cannot be created without all three durations.
            if(!byte.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommSlotDuration"], out commSlot))
            {
                throw new ArgumentException("CommSlotDuration cannot be read from the config or is not off type byte");
            }

            if(!byte.TryParse(System.Configuration.ConfigurationManager.AppSettings["CommSessionDuration"], out commSession))
            {
                throw new ArgumentException("CommSessionDuration cannot be read from the config or is not off type byte");
            }

            if (!byte.TryParse(System.Configuration.ConfigurationManager.AppSettings["WakeupSessionDuration"], out wakeupSession))
            {
                throw new ArgumentException("WakeupSessionDuration cannot be read from the config or is not off type byte");
            }

            // Enum.TryParse is case-sensitive here and also accepts numeric text.
            if(!Enum.TryParse<DataCollectionMode>(System.Configuration.ConfigurationManager.AppSettings["CollectionMode"], out dataCollectionMode))
            {
                throw new ArgumentException("CollectionMode cannot be read from the config or is not off type byte");
            }
            
            // The results are ignored, so a missing or malformed address leaves the field null and
            // construction continues.
            IPAddress.TryParse(System.Configuration.ConfigurationManager.AppSettings["ApnDns1"], out Dns1);
            IPAddress.TryParse(System.Configuration.ConfigurationManager.AppSettings["ApnDns2"], out Dns2);
        }

        /// <summary>
        /// Errors from the device read are only logged, and NumberOfDXTs keeps its previous value
        /// when the read fails.
        /// </summary>
        protected override async Task ActivateAsync()
        {
            await base.ActivateAsync();

            IsBusy = true;
            var getSRParameters = new GetSRParameters();

            try
            {
                await getSRParameters.ExecuteAsync(MainViewModel.GateS);

                if (getSRParameters.ResponseStatus != ResponseStatus.ACK)
                    throw new Exception("Unable to read");

                // A commSession of 0 from config makes the division below throw, which is caught
                // and logged. A total shorter than one session, such as 20 / 30, gives 0 DXTs,
                // which the range validation then flags.
                var commSessionTotal = getSRParameters.CommSessionDuration;
                // The total is divided by the per-DXT session that CommitAsync multiplies by, and
                // integer division drops any remainder: 95 / 30 gives 3.
                NumberOfDXTs = (byte)(commSessionTotal / commSession);
            }
            catch (Exception ex)
            {
                log.Error("Error in activating RadioSettings", ex);
            }
            finally
            {
                IsBusy = false;
            }


        }

        /// <summary>
        /// Each write must be ACKed before the next is sent. Nothing here undoes an earlier write
        /// if a later one fails, and every failure is logged and reported as false.
        /// </summary>
        public override async Task<bool> CommitAsync()
        {
            IsBusy = true;

            try
            {
                var setGsmParameters = new SetGSMParameters(ApnAddress, ApnUsername, ApnPassword, Dns1, Dns2);
                await setGsmParameters.ExecuteAsync(MainViewModel.GateS);

                if (setGsmParameters.ResponseStatus != ResponseStatus.ACK)
                    throw new Exception("Unable to write GSM parameters");

                // Total session = DXT count * per-DXT session, such as 4 * 30 = 120. The validation
                // above keeps the total within the byte.
                var setSRParameters = new SetSRParameters(wakeupSession, (byte)(NumberOfDXTs * commSession) , commSlot);
                await setSRParameters.ExecuteAsync(MainViewModel.GateS);

                if (setSRParameters.ResponseStatus != ResponseStatus.ACK)
                    throw new Exception("Unable to write SR parameters");

                // The collection mode comes only from config; this step exposes no property to
                // change it.
                var setAutoDxt = new SetAutoDxtData(dataCollectionMode);
                await setAutoDxt.ExecuteAsync(MainViewModel.GateS);

                if(setAutoDxt.ResponseStatus != ResponseStatus.ACK)
                    throw new Exception("Unable to write datacollection mode");
                
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error in committing RadioSettings", ex);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The values come from the fields as they stand and are not read back from the device.
        /// </summary>
        public override Dictionary<string, string> GetPropertiesOverview()
        {
            var dict = new Dictionary<string, string>();

            // Kept as an int; the validation keeps it within the byte sent to the device.
            var commSessionTotal = NumberOfDXTs * commSession;

            dict.Add("WakeupSession", wakeupSession.ToString());
            dict.Add("CommSlot", commSlot.ToString());
            // Reports the total, the same product that CommitAsync sends, so 4 DXTs with a session
            // of 30 give "120".
            dict.Add("CommSession", commSessionTotal.ToString());
            dict.Add("NumberOfDxt", NumberOfDXTs.ToString());
            dict.Add("Address", ApnAddress);
            dict.Add("Username", ApnUsername);
            dict.Add("Password", ApnPassword);
            dict.Add("Dns1", Dns1 == null ? "" : Dns1.ToString());
            dict.Add("Dns2", Dns2 == null ? "" : Dns2.ToString());
            dict.Add("DataCollectionMode", dataCollectionMode.ToString());
            

            return dict;
        }
    }
}
