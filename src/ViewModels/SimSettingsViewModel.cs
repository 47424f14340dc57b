/*
 * A settings step that can send a new SIM PIN to the device. Each activation resets the PIN text
 * to "0000" and clears ChangePin. CommitAsync succeeds without contacting the device unless
 * ChangePin is set. When it is set, CommitAsync parses the PIN as a number, sends it in a
 * SetGSMParameters message and reports success only on an ACK, keeping IsBusy raised while it
 * works.
 */
using Diver.Gate_S.Configurator;
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class SimSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string pin = "0000";
        private bool changePin;

        public override string Header
        {
            get { return "SIM settings"; }
        }

        public bool ChangePin
        {
            get { return changePin; }
            set
            {
                if (value != changePin)
                {
                    changePin = value;
                    OnPropertyChanged("ChangePin");
                }
            }
        }

        public string Pin
        {
            get { return pin; }
            set
            {
                if (value != pin)
                {
                    pin = value;
                    OnPropertyChanged("Pin");
                }
            }
        }

        public SimSettingsViewModel(MainViewModel mvm) : base(mvm)
        {
        }

        /// <summary>
        /// Resetting here means a PIN typed on an earlier visit to this step is not carried into a
        /// later commit.
        /// </summary>
        protected async override Task ActivateAsync()
        {
            await base.ActivateAsync();

            Pin = "0000";
            ChangePin = false;
        }

        public override async Task<bool> CommitAsync()
        {
            if (!ChangePin)
                return true;

            IsBusy = true;

            try
            {
                ushort pin = 0;
                // The PIN must be a number from 0 to 65535, and leading zeros are lost, so "0123"
                // is sent as 123. Text such as "12a" or "70000" returns false, and the finally
                // block still clears IsBusy on this early return.
                if (ChangePin && !ushort.TryParse(Pin, out pin))
                    return false;

                var setGsmParameters = new SetGSMParameters(pin);
                await setGsmParameters.ExecuteAsync(MainViewModel.GateS);

                // A non-ACK reply becomes an exception so that the catch below logs it and returns
                // false.
                if (setGsmParameters.ResponseStatus != ResponseStatus.ACK)
                    throw new Exception("Unable to write");

                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error in committing SimSettings", ex);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
