/*
 * Final step: on activation it writes a plain-text summary of the configuration into the project
 * folder, and it offers commands to exit, restart or open that summary. SaveConfigFile walks
 * MainViewModel.Steps in order and writes each settings step's Header as a section, followed by
 * the pairs from its GetPropertiesOverview. The written file's path is kept in configFilePath so
 * that ViewConfigFile can open it later. A failed save is reported in a message box and recorded
 * in ConfigFileCreated instead of being rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class FinishedViewModel : Step
    {
        private bool configFileCreated = false;

        /// <summary>
        /// Set by SaveConfigFile; stays empty until a save has built a path.
        /// </summary>
        private string configFilePath = "";

        public FinishedViewModel(MainViewModel mvm)
            : base(mvm)
        {
            ExitCommand = new DelegateCommand(obj =>
                {
                    this.MainViewModel.Finish();
                });

            RestartCommand = new DelegateCommand(obj =>
                {
                    this.MainViewModel.Reset();
                });

            ViewConfigFile = new DelegateCommand(obj =>
                {
                    ViewConfigurationFile();
                });
        }

        public override string Header
        {
            get
            {
                return "Finish";
            }
        }

        public ICommand ExitCommand { get; private set; }
        public ICommand RestartCommand { get; private set; }
        public ICommand ViewConfigFile { get; private set; }

        /// <summary>
        /// Plain flag with no change notification; it is set false before each save attempt and
        /// true only when SaveConfigFile returns without throwing.
        /// </summary>
        public bool ConfigFileCreated
        {
            get
            {
                return configFileCreated;
            }
            set
            {
                configFileCreated = value;
            }
        }

        protected override async Task ActivateAsync()
        {
            try
            {
                this.IsBusy = true;
                await base.ActivateAsync();

                // Reset on each activation so that a result from an earlier pass does not carry
                // over.
                this.ConfigFileCreated = false;     // Per default...
                try
                {
                    this.SaveConfigFile();              // Try and save the configuration file...
                    this.ConfigFileCreated = true;
                }
                catch
                {
                    // Any exception from building the path, opening the file or writing to it ends
                    // here.
                    this.ConfigFileCreated = false;
                    System.Windows.Forms.MessageBox.Show("The configuration of the Diver-Gate(S) could not be saved to file.",
                        this.MainViewModel.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// The name combines the gate's serial number with the current time to the minute, and
        /// FileMode.Create overwrites an existing file, so two saves within the same minute leave
        /// only the later file.
        /// </summary>
        private void SaveConfigFile()
        {
            //Get the path...
            string path = this.MainViewModel.ProjectFolder;
            //Get the filename...
            //Format: "{SerialNumber}_{Date} {Starttime}.dgsconfig" e.g. "637_2012-07-19 1536.dgsconfig"
            //  {Date} format: "yyyy-MM-dd"
            //  {Starttime} format: "HHmm"
            string filename = String.Format("{0}_{1}.dgsconfig", this.MainViewModel.GateS.SerialNumber, DateTime.Now.ToString("yyyy-MM-dd HHmm"));
            //Join the path and filename
            this.configFilePath = Path.Combine(path, filename);

            //Create the file
            using (FileStream fileStream = File.Open(this.configFilePath, FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.WriteLine(String.Format("Diver-Gate(S) : {0}", this.MainViewModel.GateS.SerialNumber));
                    streamWriter.WriteLine(String.Format("Current Time : {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm")));
                    // Local time minus UTC gives the offset as a TimeSpan, which is written in
                    // TimeSpan format.
                    streamWriter.WriteLine(String.Format("Time zone offset from UTC : {0}", DateTime.Now - DateTime.UtcNow));
                    streamWriter.WriteLine();

                    for (int i = 0; i < this.MainViewModel.Steps.Count; i++)
                    {
                        // Finished and connection steps are skipped, so their headers never appear
                        // as sections.
                        if ((this.MainViewModel.Steps[i] is FinishedViewModel)
                            || (this.MainViewModel.Steps[i] is ConnectionViewModel))
                        {
                            continue;
                        }

                        streamWriter.WriteLine(String.Format("[{0}]", this.MainViewModel.Steps[i].Header));

                        foreach (var property in this.MainViewModel.Steps[i].GetPropertiesOverview())
                        {
                            // Each pair becomes a "Key = Value" line, e.g. "Port = 21" under "[FTP
                            // settings]".
                            streamWriter.WriteLine(String.Format("{0} = {1}", property.Key, property.Value));
                        }

                        streamWriter.WriteLine();
                    }
                }
            }
        }

        private void ViewConfigurationFile()
        {
            // Opens the file in Notepad using whatever path the last SaveConfigFile built.
            Process.Start("notepad.exe", this.configFilePath);
        }
    }
}
