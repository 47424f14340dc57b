/*
 * A wizard step that reads the device's wake-up schedule on activation, validates the user's edits
 * and, on commit, writes the PC clock and then the schedule to the device before disconnecting.
 * ActivateAsync fills WakeupInterval and WakeupTime from the device. CommitAsync records the
 * synced time in currentTimeSend, which GetPropertiesOverview later reports with the two edited
 * values.
 */
using System;
using System.Threading.Tasks;
using log4net;
using log4net.Repository.Hierarchy;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class WakeupSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null until a CommitAsync has synced the clock. GetPropertiesOverview reads .Value,
        /// so calling it before such a commit throws.
        /// </summary>
        private DateTime? currentTimeSend = null;

        public WakeupSettingsViewModel(MainViewModel mvm): base(mvm)
        {
            this.AddValidationFor(() => this.WakeupInterval)
                .When(
                    () => {
                        bool result = false;
                        // Null counts as invalid, and so does anything under 15 minutes: 14
                        // minutes shows the message, while exactly 15 passes.
                        if (wakeupInterval == null)
                            result = true;
                        else if (WakeupInterval.Value.TotalMinutes < 15)
                            result = true;

                        return result;
                    }
                )
                .Show("Minimum wake up interval is 15 minutes");

            this.AddValidationFor(() => this.WakeupTime)
                .When(
                    () => {
                        // A null WakeupTime compares false and shows no error. The check uses the
                        // clock at validation time, so a time that was valid can become invalid as
                        // time passes.
                        return WakeupTime < DateTime.Now;
                    }
                )
                .Show("Should be later than the current time");

        }

        protected override async Task ActivateAsync()
        {
            try
            {
                // IsBusy stays true across the device round trip and is reset in finally even when
                // reading fails.
                IsBusy = true;
                var getCommand = new GetWakeupParameters();
                log.Info(string.Format("[Activate] Getting wakeup parameters"));

                await getCommand.ExecuteAsync(MainViewModel.GateS);
                
                if (getCommand.ResponseStatus != ResponseStatus.Succeeded)
                {
                    log.Error(string.Format("[Activate] Failed to load the wake up parameters: {0}",
                        getCommand.ResponseStatus));
                    // The catch below only logs this exception, so the properties keep their
                    // previous or default values.
                    throw new Exception("Unable to read");
                }

                WakeupInterval = getCommand.Interval;
                var currentTime = DateTime.Now;
                // A start time that is not in the future is replaced with the current minute plus
                // five. For example, 10:42:37 becomes 10:47:00.
                if (getCommand.StartTime <= currentTime)
                {
                    WakeupTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day,
                        currentTime.Hour, currentTime.Minute, 00) + new TimeSpan( 0, 5, 0);
                }
                else
                {
                    WakeupTime = getCommand.StartTime;

                }
            }
            catch (Exception exception)
            {
                log.Error("Error in activating ", exception);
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

                //Sync datetime
                var currentTime = DateTime.Now;
                // The clock is written first, and if that fails the wakeup parameters are never
                // sent.
                var setCommand = new SetDateTime(currentTime);
                log.Info(string.Format("[Commit] Setting datetime parameters {0}", currentTime));
                await setCommand.ExecuteAsync(MainViewModel.GateS);

                if (setCommand.ResponseStatus != ResponseStatus.Succeeded)
                {
                    log.Info(string.Format("[Commit] Failed to set datetime parameters {0}", setCommand.ResponseStatus));
                    throw new Exception("Unable to synchronize time");
                }
                // Recorded only after the device accepted the time. If the wakeup write then
                // fails, it still holds this value.
                currentTimeSend = currentTime;

                //Set the wakeup parameters
                var setWakeupCommand = new SetWakeupParameters(WakeupTime.Value, WakeupInterval.Value);
                log.Info(string.Format("[Commit] Setting wakeup parameters Time:{0} Interval:{1}", WakeupTime.Value,
                    WakeupInterval.Value));

                await setWakeupCommand.ExecuteAsync(MainViewModel.GateS);

                if (setWakeupCommand.ResponseStatus != ResponseStatus.Succeeded)
                {
                    log.Info(string.Format("[Commit] Failed to set wakeup parameters {0}", setWakeupCommand.ResponseStatus));
                    throw new Exception("Unable to set wakeup parameters");
                }

                // Reached only after both writes succeeded. It ends the session with command mode
                // disabled.
                MainViewModel.GateS.Disconnect(disableCommandMode: true);

                return true;
            }
            catch (Exception exception)
            {
                // Any failure, including a device status other than Succeeded, is logged and
                // reported as false rather than thrown.
                log.Error("Error in commiting the change", exception);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override System.Collections.Generic.Dictionary<string, string> GetPropertiesOverview()
        {
            System.Collections.Generic.Dictionary<string, string> dictionaryParameter =
                new System.Collections.Generic.Dictionary<string, string>();

            // The custom format gives days and hours:minutes, so one day shows as "01 00:00".
            // Seconds are dropped.
            dictionaryParameter.Add("WakeupInterval", WakeupInterval.Value.ToString(@"dd\ hh\:mm"));
            dictionaryParameter.Add("SyncedTime", currentTimeSend.Value.ToString("yyyy-MM-dd HH:mm"));
            dictionaryParameter.Add("WakeupTime", WakeupTime.Value.ToString("yyyy-MM-dd HH:mm"));
            
            return dictionaryParameter;
        }

        public override string Header
        {
            get { return "Wake up Settings"; }
        }

        /// <summary>
        /// Defaults to one day, which passes the 15-minute minimum.
        /// </summary>
        private TimeSpan? wakeupInterval = new TimeSpan(1, 0, 0, 0);
        public TimeSpan? WakeupInterval
        {
            get
            {
                return wakeupInterval;

            }
            set
            {
                // Notification fires only on a real change, so re-assigning the same value does
                // not re-run bindings.
                if (wakeupInterval != value)
                {
                    wakeupInterval = value;
                    OnPropertyChanged(() => WakeupInterval);
                }
            }
        }

        /// <summary>
        /// Defaults to the start of the next hour: at 14:25 it is 15:00 today, and at 23:10
        /// AddHours(24) rolls over to midnight of the next day.
        /// </summary>
        private DateTime? wakeuptime = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
        public DateTime? WakeupTime
        {
            get
            {
                return wakeuptime;

            }
            set
            {
                if (wakeuptime != value)
                {
                    wakeuptime = value;
                    OnPropertyChanged(() => WakeupTime);
                }
            }
        }
    }
}
