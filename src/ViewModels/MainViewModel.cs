using log4net;
using Microsoft.Win32;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    /// <summary>
    /// MainViewModel offers the core functionality required for the application
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Boolean indicating whether the mainwindow has to be closed
        /// </summary>
        private bool isDone = false;

        private ConfigMode configMode;

        private readonly ThreadSafeObservableCollection<Step> _steps =
                    new ThreadSafeObservableCollection<Step>();

        /// <summary>
        /// Variable have to indicate which folder should be opened when browsing
        /// </summary>
        private string projectFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Holds the name of the application
        /// </summary>
        private string applicationName = "Diver-Gate(S) Configuration Tool";

        /// <summary>
        /// Command bound to the next button
        /// </summary>
        public DelegateCommand NextCommand { get; set; }
        /// <summary>
        /// Command bound to the previous button
        /// </summary>
        public DelegateCommand PreviousCommand { get; set; }

        /// <summary>
        /// Returns the steps that should be viewed
        /// </summary>
        public ThreadSafeObservableCollection<Step> Steps
        {
            get { return _steps; }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public ConfigMode ConfigMode
        {
            get
            {
                return configMode;
            }
            set
            {
                if (value != configMode)
                {
                    configMode = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ConfigMode"));
                    }
                }
            }
        }

        /// <summary>
        /// Property which stores the current folder of the project
        /// </summary>
        public string ProjectFolder
        {
            set
            {
                if (value != projectFolder)
                {
                    projectFolder = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectFolder"));
                    }
                }
            }
            get { return projectFolder; }
        }

        /// <summary>
        /// Returns the version of the application
        /// </summary>
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Gets or sets the name of the application that is shown in the view
        /// </summary>
        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        private bool isFinished = false;

        /// <summary>
        /// Property that tells whether the Configuration has Finished to set
        /// </summary>
        public bool IsFinished
        {
            get { return isFinished; }
            private set
            {
                if (value != isFinished)
                {
                    isFinished = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsFinished"));
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // Each CanExecute query runs full validation on the current step, so errors show as
            // soon as the button state is refreshed. Next is refused once the wizard is done,
            // while any error remains, or on the last step.
            NextCommand = new DelegateCommand(async obj => await NextAsync(),
                                              obj =>
                                              {
                                                  if (isDone) return false;

                                                  CurrentStep.ValidateAll();
                                                  if (CurrentStep.HasErrors) return false;

                                                  var index = Steps.IndexOf(CurrentStep);
                                                  if (index == -1) return false; // Unexisting ViewModel present

                                                  return index < Steps.Count - 1; // No errors on ViewModel, step available
                                              });

            // Previous is refused after the finish step is reached and on the first step.
            PreviousCommand = new DelegateCommand(param => Previous(),
                                                  obj =>
                                                  {
                                                      if (isDone) return false;

                                                      var index = Steps.IndexOf(CurrentStep);
                                                      if (index == -1) return false; // Unexisting ViewModel present

                                                      return index - 1 >= 0; // Step available
                                                  });

            // Subscribed before the first InitializeSteps, so every later change of ConfigMode
            // rebuilds the step list and restarts at the first step.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "ConfigMode")
                {
                    InitializeSteps();
                }
            };
            // One mode selection instance is shared by every rebuilt list. If the steps are
            // rebuilt during its commit, it stays at index 0, so NextAsync still sees the same
            // index and advances.
            _modeSelectionViewModel = new ModeSelectionViewModel(this);
            InitializeSteps();
        }

        private void InitializeSteps()
        {
            Steps.Clear();
            if (ConfigMode == ConfigMode.Simple)
            {
                // The mode selection step must stay first; Reset always returns to Steps[0].
                Steps.Add(_modeSelectionViewModel);
                Steps.Add(new ConnectionViewModel(this));
                Steps.Add(new DiagnosticViewModel(this));
                Steps.Add(new SimpleDaemonAndFtpSettingsViewModel(this));
                Steps.Add(new SimpleDiverNetworkSettingsViewModel(this));
                Steps.Add(new SimpleRadioSettingsViewModel(this));
                Steps.Add(new SimpleAPNSettingsViewModel(this));
                Steps.Add(new WakeupSettingsViewModel(this));

                Steps.Add(new FinishedViewModel(this));
            }
            else if (ConfigMode == ConfigMode.Advanced)
            {
                Steps.Add(_modeSelectionViewModel);
                Steps.Add(new ConnectionViewModel(this));
                Steps.Add(new DiagnosticViewModel(this));
                Steps.Add(new FtpSettingsViewModel(this));
                Steps.Add(new TcpSettingsViewModel(this));
                Steps.Add(new DiverNetworkSettingsViewModel(this));
                Steps.Add(new RadioSettingsViewModel(this));
                Steps.Add(new SimSettingsViewModel(this));
                Steps.Add(new GSMAPNSettingsViewModel(this));
                Steps.Add(new DataCollectionSettingsViewModel(this));
                Steps.Add(new WakeupSettingsViewModel(this));

                Steps.Add(new FinishedViewModel(this));
            }
            else if (ConfigMode == ConfigMode.GSMRadioBand)
            {
                // This mode has no mode selection step, so Reset lands on the connection step.
                Steps.Add(new ConnectionViewModel(this));
                Steps.Add(new GSMRadioBandSettingsViewModel(this));
                Steps.Add(new FinishedViewModel(this));
            }
            // Rebuilding also drops the device reference, so a mode change needs a new connection.
            Reset();
        }

        /// <summary>
        /// Command executed when Next button is pressed
        /// </summary>
        private async Task NextAsync()
        {
            // The step and its index are taken before the commit. Only when the commit leaves the
            // same step current at the same index does the wizard advance. A commit that moved the
            // wizard elsewhere is not stepped past.
            var baseStep = CurrentStep;
            var baseIndex = Steps.IndexOf(CurrentStep);
            if (baseIndex == -1) return;
            // Guards against starting a second commit while the current one is still running.
            if (currentStep.IsBusy) return;

            var result = await currentStep.CommitAsync();
            if (result)
            {
                var index = Steps.IndexOf(CurrentStep);
                if (baseIndex == index && baseStep == CurrentStep)
                {
                    if (index < Steps.Count - 1)
                    {
                        CurrentStep = Steps[baseIndex + 1];
                    }

                    if (CurrentStep is FinishedViewModel)
                    {
                        // Reaching the finish step locks both commands until Reset or SetGateS
                        // clears this flag.
                        isDone = true;
                    }
                    else if (gateS != null && !gateS.IsConnected && CurrentStep is ModeSelectionViewModel)
                    {
                        // Resetting out of the sequence
                        // or only the first step will be displayed.
                        Reset();
                        return;
                    }
                }
            }

            // Runs after failed commits too. A device that dropped its connection sends the user
            // back to the start. A null device (already reset) is left alone.
            if (gateS != null && !gateS.IsConnected)
            {
                Reset();
            }
            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Command executed when Previous button is pressed
        /// </summary>
        private void Previous()
        {
            if (isDone) return;

            var index = Steps.IndexOf(CurrentStep);
            if (index == -1) return;

            if (currentStep.IsBusy) return;

            if (index - 1 >= 0)
            {
                CurrentStep = Steps[index - 1];
            }

            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
        }

        private Step currentStep;

        /// <summary>
        /// Gets/sets the current step that should be shown
        /// </summary>
        public Step CurrentStep
        {
            get
            {
                return currentStep;
            }
            private set
            {
                if (value != currentStep)
                {
                    // Unhook from the currently unset Step
                    try
                    {
                        // On the first assignment currentStep is null, and the exception from
                        // unhooking is swallowed. The same applies when hooking a null value.
                        currentStep.PropertyChanged -= OnPropertyChanged;
                    }
                    catch { }
                    // Only the current step is hooked, so IsValid changes of other steps never
                    // reach OnPropertyChanged.
                    currentStep = value;

                    // Hook up to the newly set Step
                    try
                    {
                        currentStep.PropertyChanged += OnPropertyChanged;
                    }
                    catch { }

                    // Indicate that the CurrentStep is set
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("CurrentStep"));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the system as if the application was just started
        /// </summary>
        public void Reset()
        {
            // Clearing the device first makes later steps unable to use a stale connection.
            gateS = null;
            // Requires at least one step; an empty list throws here.
            CurrentStep = Steps[0];
            isDone = false;
            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Set the entire process to finished. This should be called by the last step
        /// in the sequence to show the user he is done.
        /// </summary>
        internal void Finish()
        {
            IsFinished = true;
        }

        /// <summary>
        /// Gets triggered when a property on one of the ViewModels change
        /// the ViewModel must implement INotifyPropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Just raise the commandChanged
            if (args.PropertyName == "IsValid")
            {
                // Events from a step that is no longer current are ignored.
                if (sender == CurrentStep)
                {
                    NextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Sets the gateS the steps should use
        /// </summary>
        /// <param name="gateS"></param>
        public void SetGateS(Devices.DiverGate gateS)
        {
            if (gateS == null)
            {
                // A null device is rejected, so GateS is only null before connecting or after
                // Reset.
                throw new ArgumentException("", "GateS");
            }

            // Clears the finish lock so the wizard can be navigated again with the new device.
            isDone = false;
            NextCommand.RaiseCanExecuteChanged();
            PreviousCommand.RaiseCanExecuteChanged();
            this.gateS = gateS;
        }

        private readonly ModeSelectionViewModel _modeSelectionViewModel;

        private Devices.DiverGate gateS;

        public Devices.DiverGate GateS
        {
            get { return gateS; }
        }

    }
}
