/*
 * Lets the user view and change the FTP destination held by the gate: host address, port,
 * destination path and, optionally, new credentials. ActivateAsync clears every field, then fills
 * the address, port and path from a GetFtpParameters read; credentials are never read back, so
 * ChangeCredentials starts as false. CommitAsync sends a SetFtpParameters message and passes a
 * null username and password when credentials are not being changed. The constructor's validation
 * rules always require the address, port and path, and require the username and password only when
 * ChangeCredentials is set. GetPropertiesOverview feeds the configuration summary that the finish
 * step writes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using log4net;
using System.Reflection;
using System.Net.Sockets;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class FtpSettingsViewModel : Step
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string address = "";
        /// <summary>
        /// Nullable so that an empty port can be shown before anything is read, and flagged by
        /// validation.
        /// </summary>
        private ushort? port = null;
        private string projectName = "";
        /// <summary>
        /// Controls both the credential validation rules and whether credentials are sent on
        /// commit; it starts as true, but ActivateAsync sets it to false.
        /// </summary>
        private bool changeCredentials = true;
        private string username = "";
        private string password = "";

        public FtpSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            AddValidationFor(() => this.Address)
                .When(() => String.IsNullOrEmpty(this.Address))
                .Show("Cannot be null or empty");

            // Because ushort cannot be negative, this flags only null or 0 in practice; 1 through
            // 65535 pass.
            AddValidationFor(() => this.Port)
                .When(() => (this.Port == null) || (this.Port <= 0))
                .Show("Cannot be null, negative or 0");

            AddValidationFor(() => this.ProjectName)
                .When(() => String.IsNullOrEmpty(this.ProjectName))
                .Show("Cannot be null or empty");

            // Username and password are checked only when credentials are being changed, so empty
            // fields do not block the step otherwise.
            AddValidationFor(() => this.Username)
                .When(() => this.ChangeCredentials && String.IsNullOrEmpty(this.Username))
                .Show("Cannot be null or empty");

            AddValidationFor(() => this.Password)
                .When(() => this.ChangeCredentials && String.IsNullOrEmpty(this.Password))
                .Show("Cannot be null or empty");
        }

        public override string Header
        {
            get
            {
                return "FTP settings";
            }
        }

        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                if (value != this.address)
                {
                    this.address = value;
                    this.OnPropertyChanged(() => this.Address);
                }
            }
        }

        public ushort? Port
        {
            get
            {
                return this.port;
            }
            set
            {
                if (value != this.port)
                {
                    this.port = value;
                    this.OnPropertyChanged(() => this.Port);
                }
            }
        }

        public string ProjectName
        {
            get
            {
                return this.projectName;
            }
            set
            {
                if (value != this.projectName)
                {
                    this.projectName = value;
                    this.OnPropertyChanged(() => this.ProjectName);
                }
            }
        }

        public bool ChangeCredentials
        {
            get
            {
                return this.changeCredentials;
            }
            set
            {
                if (value != this.changeCredentials)
                {
                    this.changeCredentials = value;
                    this.OnPropertyChanged(() => this.ChangeCredentials);
                }
            }
        }

        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                if (value != this.username)
                {
                    this.username = value;
                    this.OnPropertyChanged(() => this.Username);
                }
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                if (value != this.password)
                {
                    this.password = value;
                    this.OnPropertyChanged(() => this.Password);
                }
            }
        }

        protected override async Task ActivateAsync()
        {
            try
            {
                await base.ActivateAsync();

                this.IsBusy = true;

                // All fields are cleared before the read so that a failed read shows empty values
                // and the validation errors above, rather than stale values from an earlier visit.
                this.Address = String.Empty;            // Empty as nothing is read at this point...
                this.Port = null;                       // Null as nothing is read at this point...
                this.ProjectName = String.Empty;        // Empty as nothing is read at this point...
                this.Username = String.Empty;           // Empty as nothing is read at this point...
                this.Password = String.Empty;           // Empty as nothing is read at this point... (Can not be read).
                this.ChangeCredentials = false;         // False as nothing is read at this point.

                GetFtpParameters message = new GetFtpParameters();
                try
                {
                    // A non-OK status is turned into an exception so that both kinds of failure
                    // reach the same log call and leave the cleared fields in place.
                    await message.ExecuteAsync(this.MainViewModel.GateS);
                    if (message.ResponseStatus != ResponseStatus.OK)
                        throw new Exception("Unable to read");

                    this.Address = message.Host;
                    this.Port = message.Port;
                    // The gate's path is shown as ProjectName without any change to its
                    // separators.
                    this.ProjectName = message.Path;
                }
                catch (Exception ex)
                {
                    log.Error("Error in activating FtpSettings", ex);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public override async Task<bool> CommitAsync()
        {
            try
            {
                this.IsBusy = true;

                string addressTemp = this.Address;
                // The cast requires Port to be non-null; the Port validation rule flags a null
                // port.
                ushort portTemp = (ushort)this.Port;
                // E.g. a typed "sites\north" is sent as "sites/north".
                string pathTemp = this.ProjectName.Replace('\\', '/');      // Change '\' to '/' if needed.
                // When ChangeCredentials is false, null is passed for both, so whatever was typed
                // in the fields is not sent.
                string usernameTemp = (this.ChangeCredentials ? this.Username : null);
                string passwordTemp = (this.ChangeCredentials ? this.Password : null);

                SetFtpParameters message = new SetFtpParameters(addressTemp, portTemp, pathTemp, usernameTemp, passwordTemp);
                try
                {
                    await message.ExecuteAsync(this.MainViewModel.GateS);
                    if (message.ResponseStatus != ResponseStatus.OK)
                        throw new Exception("Unable to write");
                    // True only on an OK status; any exception in this block or a non-OK status is
                    // logged and gives false.
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error("Error in committing FtpSettings", ex);
                    return false;
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public override Dictionary<string, string> GetPropertiesOverview()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            dictionary.Add("Address", this.Address);
            // A null port gives an empty string here, because Nullable ToString returns "" when
            // there is no value.
            dictionary.Add("Port", this.Port.ToString());
            dictionary.Add("Destination", this.ProjectName);

            // Credentials are listed only when they are being changed, and the password is masked.
            if (this.ChangeCredentials)
            {
                dictionary.Add("Username", this.Username);
                dictionary.Add("Password", "********");     // The password itself is not saved to the file.
            }

            return dictionary;
        }
    }
}
