/*
 * Configures where a gateway uploads over FTP and which daemon it contacts. The FTP address and
 * port and the daemon address and port come from application settings, while the user supplies a
 * project name and, optionally, new credentials. On activation the inputs are reset, and the
 * gateway's current FTP path is read to fill in the project name. On commit the FTP parameters are
 * written first and the daemon parameters second; any failure is logged and reported as false.
 * GetPropertiesOverview summarizes the values a commit would send.
 */
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class SimpleDaemonAndFtpSettingsViewModel : Step
    {
        #region members

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private string ftpAddress = "";
        /// <summary>
        /// Nullable, but the constructor sets it before it can return, so CommitAsync can read
        /// .Value without checking.
        /// </summary>
        private ushort? ftpPort;
        private string daemonAddress = "";
        private ushort? daemonPort;

        private string projectName = "";
        public string ProjectName
        {
            get => projectName;
            set
            {
                if (value != projectName)
                {
                    projectName = value;
                    OnPropertyChanged(() => ProjectName);
                }
            }
        }

        private string username = "";
        public string Username
        {
            get => username;
            set
            {
                if (value != username)
                {
                    username = value;
                    OnPropertyChanged(() => Username);
                }
            }
        }
        private string password = "";
        public string Password
        {
            get => password;
            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged(() => Password);
                }
            }
        }
        /// <summary>
        /// Backing field for ChangeCredentials, which decides whether Username and Password are
        /// validated and sent.
        /// </summary>
        private bool _changeCredential;

        #endregion

        #region ctors
        public SimpleDaemonAndFtpSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            // ProjectName is required whether or not credentials are being changed.
            AddValidationFor(() => ProjectName)
                .When(() => String.IsNullOrWhiteSpace(ProjectName))
                .Show("Cannot be null or empty");

            // Username and Password are only relevant if new user credentials needs to be written
            AddValidationFor(() => Username)
                .When(() => ChangeCredentials && String.IsNullOrWhiteSpace(Username))
                .Show("Cannot be null or empty");
            AddValidationFor(() => Password)
                .When(() => ChangeCredentials && String.IsNullOrWhiteSpace(Password))
                .Show("Cannot be null or empty");

            // Settings are read once at construction; a missing or blank value throws, so the step
            // cannot be created without them.
            ftpAddress = ConfigurationManager.AppSettings["FtpAddress"];
            if (String.IsNullOrWhiteSpace(ftpAddress))
                throw new ArgumentNullException("FtpAddress cannot be read from the config or is empty");

            ushort ftpPortFromConfig = 0;
            // TryParse fails both for a missing key and for values outside 0 to 65535, such as
            // "70000".
            if (!ushort.TryParse(ConfigurationManager.AppSettings["FtpPort"], out ftpPortFromConfig))
                throw new ArgumentException("FtpPort cannot be read from the config or is not off type ushort");
            this.ftpPort = ftpPortFromConfig;

            daemonAddress = ConfigurationManager.AppSettings["DaemonAddress"];
            if (String.IsNullOrWhiteSpace(daemonAddress))
                throw new ArgumentNullException("DaemonAddress cannot be read from the config or is empty");

            ushort portFromConfig = 0;
            if (!ushort.TryParse(ConfigurationManager.AppSettings["DaemonPort"], out portFromConfig))
                throw new ArgumentException("DaemonPort cannot be read from the config or is not off type ushort");
            this.daemonPort = portFromConfig;

        }

        #endregion

        protected async override Task ActivateAsync()
        {
            await base.ActivateAsync();
            IsBusy = true;
            // Reset before reading, so a failed read leaves an empty project name and credentials
            // off rather than values from an earlier activation.
            this.ProjectName = string.Empty;
            this.ChangeCredentials = false;
            this.Username = string.Empty;
            this.Password = string.Empty;
            try
            {
                GetFtpParameters message = new GetFtpParameters();
                await message.ExecuteAsync(MainViewModel.GateS);
                if (message.ResponseStatus != ResponseStatus.Success)
                    throw new Exception("Unable to read");

                if (message.Path != null)
                {
                    // Split os specific! Therefore always use "/" as a splitter and convert it to "\", because this is the converter ShowIpToString
                    string ftpPath = message.Path;
                    // Example: "Site1/tags/x" becomes "Site1\tags\x"; the first backslash is at
                    // index 5, so the project name is "Site1". A path with no separator is kept
                    // whole, and a leading separator yields an empty name.
                    ftpPath = ftpPath.Replace("/", "\\");

                    int firstSlash = ftpPath.IndexOf('\\');
                    if (firstSlash != -1)
                        ftpPath = ftpPath.Remove(firstSlash);

                    this.ProjectName = ftpPath;
                }
            }
            catch (Exception e)
            {
                // Read failures are only logged; activation still finishes and IsBusy is cleared.
                log.Error("Error in activating FtpSettings", e);
            }
            IsBusy = false;
        }

        public async override Task<bool> CommitAsync()
        {
            try
            {
                // Set inside the try so the finally clears it on success, failure and exception
                // alike.
                IsBusy = true;

                // Ftp settings (IP & port is taken from the config. The path is a combination of ProjectName and the tag itself)
                SetFtpParameters message = new SetFtpParameters(ftpAddress: ftpAddress, ftpPort: ftpPort.Value,
                    path: this.ProjectName.Replace('\\', '/'),
                    username: ChangeCredentials ? this.Username : null, password: ChangeCredentials ? this.Password : null);
                // The path turns backslashes back into "/", so "A\B" is sent as "A/B". When
                // ChangeCredentials is false, username and password are passed as null.
                await message.ExecuteAsync(MainViewModel.GateS);
                if (message.ResponseStatus != ResponseStatus.Success)
                    throw new Exception("Unable to write FTP parameters");

                // daemon settings
                SetGPRSParameters messageGprs = new SetGPRSParameters(daemonAddress, daemonPort.Value);
                // Runs only after the FTP write succeeded; if this write fails, the FTP settings
                // already written stay on the gateway.
                await messageGprs.ExecuteAsync(MainViewModel.GateS);
                if (messageGprs.ResponseStatus != ResponseStatus.Success)
                    throw new Exception("Unable to write Daemon parameters");

                return true;
            }
            catch (Exception e)
            {
                log.Error("Error in committing FtpSettings", e);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override Dictionary<string, string> GetPropertiesOverview()
        {
            // Address and port are the configured values, since the user cannot edit them in this
            // step.
            Dictionary<string, string> overview = new Dictionary<string, string>
            {
                { "Address", ftpAddress },
                { "Port", ftpPort.ToString() },
                { nameof(ProjectName), ProjectName }
            };
            // The username and password appear in the overview only when new credentials are to be
            // written; the password is masked, so it is not saved to the file.
            if (ChangeCredentials)
            {
                // Reads the backing field, which holds the same value as Username.
                overview.Add(nameof(Username), username);
                overview.Add(nameof(Password), "********");
            }
            return overview;
        }

        public override string Header => "Ftp settings";

        /// <summary>
        /// While false, the Username and Password validations never fire and CommitAsync sends null
        /// credentials.
        /// </summary>
        public bool ChangeCredentials
        {
            get => _changeCredential;
            set
            {
                if (value != _changeCredential)
                {
                    _changeCredential = value;
                    OnPropertyChanged(() => ChangeCredentials);
                }
            }
        }
    }
}
