using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using ALTALIX.Diver;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    /// <summary>
    /// The view model for the GSM radio-band settings screen.
    /// </summary>
    public class GSMRadioBandSettingsViewModel : Step
    {
        #region Fields
        /// <summary>
        /// The collection containing the available COM-ports.
        /// </summary>
        private ThreadSafeObservableCollection<string> _commPortCollection = new ThreadSafeObservableCollection<string>();
        /// <summary>
        /// The selected COM-port.
        /// </summary>
        public String _selectedCommPort;
        /// <summary>
        /// The selected GSM radio-band.
        /// </summary>
        public GSMRadioBand _selectedGSMRadioBand;
        /// <summary>
        /// The error message when changing the GSM radio-band was unsucessful.
        /// </summary>
        private string _gsmRadioBandChangeErrorMessage = String.Empty;
        #endregion
        
        #region Properties
        /// <summary>
        /// Gets the header to be used by the <see cref="Step" />when rendering its title in the UI.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public override String Header { get { return "GSM radio-band settings"; } }

        public ThreadSafeObservableCollection<string > CommPortCollection
        {
	        get { return _commPortCollection; }
	        set 
	        { 
		        if(value != _commPortCollection)
		        {
			        _commPortCollection = value;
			        OnPropertyChanged(()=>CommPortCollection);
		        }
	        }
        }

        /// <summary>
        /// Gets or sets the selected COM-port.
        /// </summary>
        public string SelectedCommPort
        {
	        get { return _selectedCommPort; }
	        set 
	        { 
		        if(value != _selectedCommPort)
		        {
			        _selectedCommPort = value;
			        OnPropertyChanged(()=>SelectedCommPort);
		        }
	        }
        }

        /// <summary>
        /// Gets or sets the selected GSM radio-band.
        /// </summary>
        public GSMRadioBand SelectedGSMRadioBand 
        {
	        get { return _selectedGSMRadioBand; }
	        set 
	        { 
		        if(value != _selectedGSMRadioBand)
		        {
			        _selectedGSMRadioBand = value;
			        OnPropertyChanged(()=>SelectedGSMRadioBand);
		        }
	        }
        }

        /// <summary>
        /// Gets or sets the GSM radio-band change error message.
        /// </summary>
        public string GsmRadioBandChangeErrorMessage 
        {
	        get { return _gsmRadioBandChangeErrorMessage; }
	        set 
	        { 
		        if(value != _gsmRadioBandChangeErrorMessage)
		        {
			        _gsmRadioBandChangeErrorMessage = value;
			        OnPropertyChanged(()=>GsmRadioBandChangeErrorMessage);
		        }
	        }
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        public System.Windows.Input.ICommand RefreshCommand { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the <see cref="GSMRadioBandSettingsViewModel" />class.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        public GSMRadioBandSettingsViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            // The command rescans the ports on demand, for instance after a cable was plugged in.
            RefreshCommand = new DelegateCommand(async (parameter) => await RefreshAsync());            

            // The validation message shows while the port is null, empty or only whitespace, which
            // is also the state when no port could be opened.
            AddValidationFor(() => SelectedCommPort).When(() => string.IsNullOrWhiteSpace(SelectedCommPort)).Show("Select a COM-port.");

            //Reset the GSM radio-band change error message
            PropertyChanged += (sender, args) =>
            {
                // Any change of port or band clears the last error, so the message always belongs
                // to the current selection. Clearing the message raises a change for another
                // property name, so this handler does not retrigger itself.
                if ((args.PropertyName == GetPropertyName(() => SelectedCommPort)) || (args.PropertyName == GetPropertyName(() => SelectedGSMRadioBand)))
                {
                    GsmRadioBandChangeErrorMessage = String.Empty;
                }
            };
        }

        #endregion

        #region Methods
        /// <summary>
        /// Called when the screen has been loaded and made visible to the user.
        /// </summary>
        /// <returns>The <see cref="Task" /> object representing the asynchronous operation.</returns>
        protected override async Task ActivateAsync()
        {
            // The band is reset on every activation, so the user must choose again; CommitAsync
            // rejects None.
            this.SelectedGSMRadioBand = GSMRadioBand.None;
            this.GsmRadioBandChangeErrorMessage = String.Empty;
            
            //Scan the available COM-ports
            await RefreshAsync();        
        }

        /// <summary>
        /// Commits the selected GSM radio-band.
        /// </summary>
        /// <returns>A <see cref="Task" /> that completes when the user is allowed to move on to the next screen.</returns>
        /// <remarks>Derived classes e.g. a screen can override this method to implement custom behavior. The result of a asynchronous long running action should be that there is no more background activity taking place.</remarks>
        public override async Task<bool> CommitAsync()
        {
            // IsBusy is raised before the early checks, so every early return below must reset it;
            // the finally block only covers the last try.
            IsBusy = true;
            this.GsmRadioBandChangeErrorMessage = String.Empty;
            if (this.SelectedGSMRadioBand == GSMRadioBand.None)
            {
                this.GsmRadioBandChangeErrorMessage = "Select a GSM radio-band.";
                IsBusy = false;
                return false;
            }

            try
            {
                // A false result is turned into an exception so that a failed check and a thrown
                // error share one catch and one user message.
                if (!await this.IsCommConnectedAsync(this.SelectedCommPort))
                {
                    throw new Exception();
                }
            }
            catch
            {
                this.GsmRadioBandChangeErrorMessage = "The selected COM port is not connected. Make sure the correct COM port is selected and the COM cable is connected correctly to the Diver-Gate(S) and your computer.";
                IsBusy = false;
                return false;
            }

            try
            {
                //Change the GSM radio-band
                var changeGsmRadioBandRequest = new ChangeGSMRadioBandRequest(this.MainViewModel.GateS, this.SelectedCommPort);
                await changeGsmRadioBandRequest.ExecuteAsync(this.SelectedGSMRadioBand);

                // After successful programming the tool closes, because the device must be
                // repowered. Returning false keeps the wizard from advancing while Finish runs.
                System.Windows.Forms.MessageBox.Show("The GSM radio-band was programmed successfully. Restart the Diver-Gate(S) by repowering the device. The " + this.MainViewModel.ApplicationName + " will now close.", this.MainViewModel.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                this.MainViewModel.Finish();
                return false;                
            }
            catch (Exception)
            {
                // Finish is not called on failure, so the user can correct the setup and retry on
                // the same screen.
                this.GsmRadioBandChangeErrorMessage = "An error occured during the GSM radio-band configuration. Make sure only the \"Status\" led is blinking before retrying";
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Scans the available COM-port.
        /// </summary>
        /// <returns>A <see cref="Task" /> that completes when the scan has been completed.</returns>
        private async Task RefreshAsync()
        {   
            //Scan the available COM-ports
            this.CommPortCollection.Clear();
            // A port is listed only if it can be opened right now; ports held by another program
            // are left out. Each test port is closed again at once so it can be reopened later.
            foreach (String commPort in SerialPort.GetPortNames())
            {
                SerialPort serialPort = null;
                try
                {
                    serialPort = new SerialPort(commPort);
                    serialPort.Open();
                    this.CommPortCollection.Add(commPort);
                }
                catch {}
                finally
                {
                    if ((serialPort != null) && serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                }
            }

            //Select the first available COM-port
            if (this.CommPortCollection.Count > 0)
            {                
                // The first openable port is preselected. With no openable ports the collection
                // stays empty and no port is selected.
                this.SelectedCommPort = this.CommPortCollection[0];
            }
            else
            {
                this.SelectedCommPort = null;
            }
        }

        /// <summary>
        /// Asynchronously checks whether the specified COM-port is connected with the Diver-Gate(S), by checking if it can receive a response when sending a message to the Diver-Gate(S) while it is in direct request command mode.
        /// </summary>
        /// <param name="commPort">The COM-port for which to check the connection.</param>
        /// <returns>A <see cref="Task{Boolean}" /> that represents the result of the asynchronous operation. If the specified comm port is connected with the Diver-Gate(S) <see langword="true" /> is returned; otherwise <see langword="false" /> is returned.</returns>
        private async Task<bool> IsCommConnectedAsync(string commPort)
        {
            SerialPort serialPort = null;
            try
            {
                string characterBuffer = String.Empty;
                bool isCommConfirmedConnected = false;
                object characterBufferLock = new object();
                //Open the COM port
                serialPort = new SerialPort(this.SelectedCommPort);
                serialPort.BaudRate = 115200;
                serialPort.StopBits = StopBits.One;
                serialPort.DataBits = 8;
                serialPort.Parity = Parity.None;
                serialPort.Handshake = Handshake.None;

                serialPort.Open();

                // The handler is attached after Open but before the request is sent, so the
                // device's answer cannot arrive unobserved. SerialPort raises DataReceived on a
                // worker thread, not the UI thread.
                serialPort.DataReceived += (sender, args) =>
                {
                    string strBuffer = String.Empty;

                    // Read all the data waiting in the buffer
                    int bytesToRead = serialPort.BytesToRead;

                    // No bytes left do not process
                    if (bytesToRead == -1)
                    {
                        return;
                    }
                    byte[] buffer = new byte[bytesToRead];

                    // Read all available bytes
                    if (serialPort.Read(buffer, 0, buffer.Length) != bytesToRead)
                    {
                        throw new Exception("Invalid length readed");
                    }

                    // Parse the bits and internally pass onto event handler
                    strBuffer = Encoding.ASCII.GetString(buffer, 0, buffer.Length);

                    lock (characterBufferLock)
                    {
                        characterBuffer += strBuffer;
                        while (true)
                        {
                            // Data arrives in arbitrary chunks, so text is gathered until a CR LF
                            // pair ends a line. A trailing partial line stays in the buffer for
                            // the next chunk.
                            int newLineLocation = characterBuffer.IndexOf("\r\n");
                            if (newLineLocation == -1)
                            {
                                //No full line received yet
                                break;
                            }

                            // Example: the buffer "ab 03\r\nxy" gives the line "ab 03" here, and
                            // the next statement leaves "xy" (index 5 plus the 2 separator
                            // characters are removed).
                            string line = characterBuffer.Remove(newLineLocation).Trim();
                            characterBuffer = characterBuffer.Remove(0, newLineLocation + 2);

                            //Check the version message
                            if (line.Equals("ab 03 00 00 00 ff cd", StringComparison.OrdinalIgnoreCase))
                            {
                                isCommConfirmedConnected = true;
                            }
                        }
                    }
                };

                // Create the request
                var request = new GetSerialNumber();
                // Execute it
                await request.ExecuteAsync(this.MainViewModel.GateS);

                // Both conditions must hold: the request reports Ok, and the expected line was
                // seen on the opened port.
                if (!request.ResponseStatus.Equals(ALTALIX.Diver.Communication.ResponseStatus.Ok))
                {
                    return false;
                }

                // The handler runs on a worker thread and may see the line just after the request
                // completes, so the line is waited for up to a second.
                for (int wait = 0; wait < 100 && !isCommConfirmedConnected; wait++)
                {
                    await TaskEx.Delay(10);
                }

                if (!isCommConfirmedConnected)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                // Any exception, including failure to open the port, is reported as not connected.
                return false;
            }
            finally
            {
                // The port is closed in every case, so it is free again for the programming
                // request that follows.
                if ((serialPort != null) && serialPort.IsOpen)
                {
                    serialPort.Close();
                }
            }
        }
        #endregion
    }
}
