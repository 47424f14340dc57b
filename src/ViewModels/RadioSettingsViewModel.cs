using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System.Collections.Generic;
using log4net;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    /// <summary>
    /// This step reads and writes the gate's radio timing. In Basic mode only the DXT count is
    /// edited and the timings are derived from it; in Advanced mode the three timings are edited
    /// directly.
    /// </summary>
    public class RadioSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Public Properties

        public override string Header => "Radio settings";

        /// <summary>
        /// A flag that indicates whether change to the Radio settings occurred
        /// </summary>
        private bool change;
        public bool Change
        {
            get => change;
            set
            {
                if (value != change)
                {
                    change = value;
                    OnPropertyChanged(nameof(Change));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected config mode
        /// </summary>
        private ConfigMode selectedConfigMode;
        public ConfigMode SelectedConfigMode
        {
            get => selectedConfigMode;
            set
            {
                if (value != selectedConfigMode)
                {
                    selectedConfigMode = value;
                    OnPropertyChanged(() => SelectedConfigMode);
                }
            }
        }

        /// <summary>
        /// Gets or sets the available config modes
        /// </summary>
        private ConfigMode[] availableConfigModes = {ConfigMode.Basic, ConfigMode.Advanced };
        public ConfigMode[] AvailableConfigModes => availableConfigModes;

        /// <summary>
        /// Gets whether currently the config mode is set to Basic
        /// </summary>
        public bool IsSimpleMode => SelectedConfigMode == ConfigMode.Basic;
        /// <summary>
        /// Gets whether currently the config mode is set to Advanced
        /// </summary>
        public bool IsAdvanceMode => SelectedConfigMode == ConfigMode.Advanced;

        /// <summary>
        /// Gets and sets the number of DXTs, the base units for tag measurements
        /// </summary>
        private byte numberOfDXTs = 1;
        public byte NumberOfDXTs
        {
            get => numberOfDXTs;
            set
            {
                if (value != numberOfDXTs)
                {
                    numberOfDXTs = value;
                    OnPropertyChanged(() => NumberOfDXTs);
                }
            }
        }

        /// <summary>
        /// Gets and sets the time they master waits for a slave tot wake up
        /// </summary>
        private byte wakeupSession = 29;
        public byte WakeupSession
        {
            get => wakeupSession;
            set
            {
                if (value != wakeupSession)
                {
                    wakeupSession = value;
                    OnPropertyChanged(nameof(WakeupSession));
                }
            }
        }
        /// <summary>
        /// gets and sets the length of the session during which the master tries to establish a connection with a slave
        /// </summary>
        private byte commSession = 30;
        public byte CommSession
        {
            get => commSession;
            set
            {
                if (value != commSession)
                {
                    commSession = value;
                    OnPropertyChanged(nameof(CommSession));
                }
            }
        }
        /// <summary>
        /// gets and sets the length of the time slot duration in which the master speaks to the slave
        /// </summary>
        private byte commSlot = 30;
        public byte CommSlot
        {
            get => commSlot;
            set
            {
                if (value != commSlot)
                {
                    commSlot = value;
                    OnPropertyChanged(nameof(CommSlot));
                }
            }
        }

        #endregion

        #region Constructors
        public RadioSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            // IsSimpleMode and IsAdvanceMode are derived from SelectedConfigMode and have no
            // setters, so they are re-announced here to keep bound views and the mode-dependent
            // validations current.
            PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs args)
            {
                if (args.PropertyName == nameof(SelectedConfigMode))
                {
                    OnPropertyChanged(() => IsSimpleMode);
                    OnPropertyChanged(() => IsAdvanceMode);
                }
            };
            // Once this step active, Commit button is always active. Therefore, the change flag is needed
            AddValidationFor(() => NumberOfDXTs)
                .When(() => Change && IsSimpleMode && (NumberOfDXTs < 1 || NumberOfDXTs > 17))
                .Show("Should be between 1 and 17");
            // Each limit is checked only in the mode that shows the field and only once Change is
            // set. Values read from the gate therefore raise no error until the user edits
            // something.
            AddValidationFor(() => WakeupSession)
                .When(() => Change && IsAdvanceMode && WakeupSession < 15)
                .Show("Should be at least 15 seconds (DXT wakeup cycle)");
            AddValidationFor(() => CommSession)
                .When(() => Change && IsAdvanceMode && CommSession < 10)
                .Show("Minimum is 10 seconds");
            AddValidationFor(() => CommSlot)
                .When(() => Change && IsAdvanceMode && CommSlot < 10)
                .Show("Minimum is 10 seconds");
        }
        #endregion

        #region Overrides
        protected override async Task ActivateAsync()
        {
            await base.ActivateAsync();
            IsBusy = true;
            // to remain with activated tab even if TagReceived event occurs
            this.Change = false;
            // We initialize CommSlot and CommSession with 30, and WakeupSession with 29
            // We do that, because if NumberOfDXTs is 1 (which is the default if everything crashes and calculations are wrong) we initialize it to those values anyways
            this.CommSlot = 30;
            this.CommSession = 30;
            this.WakeupSession = 29;
            GetSRParameters message = new GetSRParameters();
            try
            {
                await message.ExecuteAsync(MainViewModel.GateS);
                // On a failed read the catch only logs, so the defaults set above stay in place
                // and the step still becomes ready.
                if (message.ResponseStatus != ResponseStatus.Success)
                    throw new Exception("Unable to read");

                // Radio and communication settings
                this.WakeupSession = message.WakupSessionDuration;
                this.CommSession = message.CommSessionDuration;
                this.CommSlot = message.CommSlotDuration;

                // Basic mode writes 15 seconds of session per DXT, so dividing by 15 recovers the
                // count, e.g. a session of 45 gives 3. Integer division drops any remainder, and a
                // session under 15 gives 0.
                this.NumberOfDXTs = (byte)(this.CommSession / 15);

                // Basic mode is only chosen when the read values match exactly what Basic would
                // write (wakeup 29, slot 15, session a multiple of 15). Any other combination is
                // shown in Advanced so that no hand-set value is lost.
                if (this.WakeupSession == 29 && this.CommSlot == 15 &&
                    this.CommSession % 15 == 0)
                    this.SelectedConfigMode = ConfigMode.Basic;
                else
                    this.SelectedConfigMode = ConfigMode.Advanced;
            }
            catch (Exception e)
            {
                log.Error("Error in activating RadioSettings", e);
            }
            IsBusy = false;
        }

        /// <summary>
        /// This returns true without writing when Change is false, so an untouched step counts as
        /// committed.
        /// </summary>
        public override async Task<bool> CommitAsync()
        {
            // only write to gate if something has changed
            if (this.Change == false)
            {
                return true;
            }

            this.IsBusy = true;
            SetSRParameters message = null;
            try
            {
                // Radio and communication settings
                if (IsAdvanceMode)
                {
                    message = new SetSRParameters(wakeupSession: WakeupSession, commSessionDuration: CommSession, commSlotDuration: CommSlot);
                
                }
                else
                {
                    // Basic mode fixes wakeup at 29 and slot at 15 and sizes the session as 15 per
                    // DXT, e.g. 17 DXTs give 255, the largest value a byte holds. That is why the
                    // DXT limit is 17.
                    message = new SetSRParameters(wakeupSession: 29, commSessionDuration: (byte)(NumberOfDXTs * 15), commSlotDuration: 15);
                }
                await message.ExecuteAsync(MainViewModel.GateS);
                if (message.ResponseStatus != ResponseStatus.Success)
                    throw new Exception("Unable to write");
                return true;
            }
            catch (Exception e)
            {
                log.Error("Error in committing RadioSettings", e);
                return false;
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public override Dictionary<string, string> GetPropertiesOverview()
        {
            Dictionary<string, string> overview = null;
            // The Basic overview shows the values that CommitAsync would write in Basic mode, not
            // the stored fields.
            if (IsAdvanceMode)
            {
                overview = new Dictionary<string, string>
                {
                    { "ConfigMode", this.SelectedConfigMode.ToString()},
                    { nameof(WakeupSession), this.WakeupSession.ToString()},
                    { nameof(CommSlot), this.CommSlot.ToString()},
                    { nameof(CommSession), this.CommSession.ToString()}
                };
            }
            else
            {
                overview = new Dictionary<string, string>
                {
                    { "ConfigMode", this.SelectedConfigMode.ToString()},
                    { nameof(WakeupSession), "29"},
                    { nameof(CommSlot), "15"},
                    { nameof(CommSession), (15 * NumberOfDXTs).ToString()}
                };
            }
            return overview;
        }
        #endregion
    }
}
