using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;
using Microsoft.Win32;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.IO;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
	/// <summary>
	/// Provides a viewmodel for the view establishing connection with a Diver-Gate(S).
	/// </summary> 
	public class ConnectionViewModel : Step
	{
		/// <summary>
		/// Logger is named after the declaring type, so log output from this step is filtered under
		/// ConnectionViewModel.
		/// </summary>
		private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string diverGateDriverUrl = "http://www.vendor.example/groundwater-software/diver-data-management/diver-office";
		private SearchMode searchMode;
		private string lastSelectedComPort;
		private string selectedComPort;
		private ThreadSafeObservableCollection<string> comPortCollection = new ThreadSafeObservableCollection<string>();
		private DiverGate selectedGateS;
		private ThreadSafeObservableCollection<DiverGate> gateSCollection = new ThreadSafeObservableCollection<DiverGate>();

		/// <summary>
		/// Creates a new instance of ConnectionViewModel
		/// </summary>
		/// <param name="mvm">a reference to the MainViewModel</param>
		public ConnectionViewModel(MainViewModel mvm) : base(mvm)
		{
			// The async lambda becomes async void, so an exception thrown by RefreshAsync is not
			// observed by the command.
			RefreshCommand = new DelegateCommand(async (object parameter) =>
			{
				await this.RefreshAsync();
			});

			// Each validation rule only applies in its own mode, so an empty list in the inactive
			// mode never blocks the step.
			this.AddValidationFor(() => this.SelectedGateS)
				.When(() => AutomaticSearch && this.SelectedGateS == null)
				.Show("No Diver-Gate(S) is selected");

			this.AddValidationFor(() => this.SelectedComPort)
				.When(() => ManualSearch && this.SelectedComPort == null)
				.Show("No Com port is selected");

			// ManualSearch and AutomaticSearch are derived from SearchMode, so bindings to them
			// need their own change notifications whenever SearchMode changes.
			this.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs param) =>
			{
				if (param.PropertyName == "SearchMode")
				{
					this.OnPropertyChanged("ManualSearch");
					this.OnPropertyChanged("AutomaticSearch");
				}
			};

			// The app setting overrides the built-in driver link only when the key is present; an
			// empty value still replaces it.
			string url = ConfigurationManager.AppSettings["DiverGateDriverUrl"];

			if (url != null)
			{
				this.DiverGateDriverUrl = url;
			}
		}

		/// <summary>
		/// Gets the header of the view.
		/// </summary>
		public override string Header
		{
			get
			{
				return "Setup connection";
			}
		}

		/// <summary>
		/// Gets the DiverGate driver url
		/// </summary>
		public string DiverGateDriverUrl
		{
			get { return this.diverGateDriverUrl; }
			private set
			{
				if (value != this.diverGateDriverUrl)
				{
					this.diverGateDriverUrl = value;
					this.OnPropertyChanged("DiverGateDriverUrl");
				}
			}
		}

		/// <summary>
		/// Gets and sets the selected search mode.
		/// </summary>
		public SearchMode SearchMode
		{
			get { return this.searchMode; }
			set
			{
				if (value != this.searchMode)
				{
					this.searchMode = value;
					this.OnPropertyChanged("SearchMode");
				}
			}
		}

		/// <summary>
		/// Gets and sets if the manual search mode is selected.
		/// </summary>
		public bool ManualSearch
		{
			get { return this.SearchMode == SearchMode.Manual; }
			set
			{
				// Setting false while manual is active still switches to manual, so the radio pair
				// can only be changed by setting the other option true.
				if (value != this.ManualSearch)
				{
					this.SearchMode = SearchMode.Manual;

					if (this.ManualSearch)
					{
						// Not awaited; the refresh runs on while the setter returns, and its
						// failures are not observed here.
						this.RefreshAsync();
					}
				}
			}
		}

		/// <summary>
		/// Gets and sets if the automatic search mode is selected.
		/// </summary>
		public bool AutomaticSearch
		{
			get { return this.SearchMode == SearchMode.Automatic; }
			set
			{
				if (value != this.AutomaticSearch)
				{
					this.SearchMode = SearchMode.Automatic;

					if (this.AutomaticSearch)
					{
						this.RefreshAsync();
					}
				}
			}
		}

		/// <summary>
		/// Gets and sets the com ports.
		/// </summary>
		public ThreadSafeObservableCollection<string> ComPortCollection
		{
			get { return comPortCollection; }
			set
			{
				if (value != this.comPortCollection)
				{
					this.comPortCollection = value;
					this.OnPropertyChanged("ComPortCollection");
				}
			}
		}

		/// <summary>
		/// Gets and sets the selected com port.
		/// </summary>
		public string SelectedComPort
		{
			get { return this.selectedComPort; }
			set
			{
				// A null current value always raises the notification, even when null is assigned
				// again, so bindings re-read the selection.
				if (value != this.selectedComPort || this.selectedComPort == null)
				{
					// Null is not remembered, so clearing the selection during a refresh keeps the
					// last real port for reselection afterwards.
					if (value != null)
						this.lastSelectedComPort = value;

					this.selectedComPort = value;
					this.OnPropertyChanged("SelectedComPort");
				}
			}
		}

		/// <summary>
		/// Gets the refresh command.
		/// </summary>
		public ICommand RefreshCommand { get; set; }

		/// <summary>
		/// Gets and sets the connected Diver-Gate(S).
		/// </summary>
		public ThreadSafeObservableCollection<DiverGate> GateSCollection
		{
			get { return gateSCollection; }
			set
			{
				if (value != this.gateSCollection)
				{
					this.gateSCollection = value;
					this.OnPropertyChanged("GateSCollection");
				}
			}
		}

		/// <summary>
		/// Gets and sets the selected device.
		/// </summary>
		public DiverGate SelectedGateS
		{
			get { return this.selectedGateS; }
			set
			{
				// Same rule as SelectedComPort: a null selection always re-notifies.
				if (value != this.selectedGateS || this.selectedGateS == null)
				{
					this.selectedGateS = value;
					this.OnPropertyChanged("SelectedGateS");
				}
			}
		}

		///<inheritdoc/>
		protected async override Task ActivateAsync()
		{
			// Ports are scanned before the base activation runs.
			await this.RefreshAsync();
			await base.ActivateAsync();
		}

		/// <summary>
		/// Refreshes the view.
		/// </summary>
		private async Task RefreshAsync()
		{
			this.IsBusy = true;

			//Disconnects the device and removes it from the list
			if (this.SelectedGateS != null)
			{
				//Disposes the selected device if it has not been added to the list of connected devices
				if (!this.GateSCollection.Contains(this.SelectedGateS))
				{
					// A device picked in manual mode is never in the list, so it is released here;
					// listed devices are released in the loop below.
					this.SelectedGateS.Disconnect(false);
					this.SelectedGateS.Dispose();
				}
			}

			// Every found device holds an open serial connection, which is released before the
			// port scan opens the ports again.
			foreach (var gate in this.GateSCollection)
			{
				gate.Disconnect(false);
				gate.Dispose();
			}

			this.GateSCollection.Clear();

			//Clears the selected device
			this.SelectedGateS = null;

			//Clears the COM ports list
			this.SelectedComPort = null;
			this.ComPortCollection.Clear();

			//Gets the available com ports
			string[] serialPortNames = SerialPort.GetPortNames();

			//Gets the valid ALTALIX Usb Virtual Com ports
			//Someone can insert a USB device which have the same name as the Diver-Gate USB
			//The com port names included in the ALTALIX Usb Virtual Com ports will be added to the COM ports list
			RegistryKey localKey = Registry.LocalMachine;
			// SERIALCOMM lists the active serial devices; only values whose names contain USBSER
			// are kept, so other devices that use the same port name are skipped. With no key, the
			// list is empty and no port is offered.
			RegistryKey activeSerialCommRegisteryKey = localKey.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
			var altalixUsbComPorts = activeSerialCommRegisteryKey == null
				? new List<string>()
				: (
				from name in activeSerialCommRegisteryKey.GetValueNames()
				where name.Contains("USBSER")
				select activeSerialCommRegisteryKey.GetValue(name).ToString())
				.ToList();
			if (activeSerialCommRegisteryKey != null)
				activeSerialCommRegisteryKey.Close();

			//Tries connecting to the serialport
			foreach (string comPort in serialPortNames)
			{
				//Check if the com port is a valid ALTALIX USB Virtual Com port
				if (altalixUsbComPorts.Contains(comPort))
				{
					// Manual mode only lists the ports; automatic mode opens each one to identify
					// a device.
					if (this.ManualSearch)
					{
						this.ComPortCollection.Add(comPort);
					}
					else
					{
						try
						{
							SerialPort serialPort = new SerialPort(comPort);

							// Ports are probed one at a time; one failing port is swallowed so the
							// scan goes on.
							await this.RunAsync(() =>
							{
								DiverGate gateS = new DiverGate(new SerialPortConnection(serialPort));

								if (gateS.Identified)
								{
									this.GateSCollection.Add(gateS);

									//Selects the first device
									if (this.GateSCollection.Count == 1)
										this.SelectedGateS = gateS;
								}
								else
								{
									gateS.Disconnect(false);
									gateS.Dispose();
								}
							});
						}
						catch
						{ }
					}
				}
			}

			//For easing the manual search
			if (this.ManualSearch)
			{
				if (this.ComPortCollection.Count > 0)
				{
					// The port chosen before the refresh is kept if it is still present, otherwise
					// the first port is chosen.
					if (this.ComPortCollection.Contains(this.lastSelectedComPort))
						this.SelectedComPort = this.lastSelectedComPort;
					else
						this.SelectedComPort = this.ComPortCollection[0];
				}
			}

			this.IsBusy = false;
		}

		/// <inheritdoc/>
		public async override Task<bool> CommitAsync()
		{
			// A missing choice in the current mode fails the commit without touching the device.
			if ((this.AutomaticSearch && this.SelectedGateS == null) ||
			   (this.ManualSearch && String.IsNullOrEmpty(this.SelectedComPort)))
				return false;

			if (this.ManualSearch)
			{
				try
				{
					this.IsBusy = true;

					SerialPort serialPort = new SerialPort(this.SelectedComPort);

					//Checks if there is a Diver-Gate(S) attached to the com port
					await this.RunAsync(() =>
					{
						DiverGate gateS = new DiverGate(new SerialPortConnection(serialPort));

						if (gateS.Identified)
						{
							this.log.Info(String.Format("####SELECTED {0}#####", gateS.SerialNumber));
							// Assigned to the field, so no change notification is raised.
							this.selectedGateS = gateS;
						}
						else
						{
							gateS.Disconnect(false);
							gateS.Dispose();
							// Turns a failed identification into the catch path, which logs it and
							// returns false.
							throw new Exception();
						}
					});
				}
				catch (Exception e)
				{
					this.log.Error("Error in selecting a Diver-Gate(S)", e);
					return false;
				}
				finally
				{
					this.IsBusy = false;
				}
			}

			//Checks if a device is selected
			if (this.SelectedGateS != null && this.SelectedGateS.Identified)
			{
				//Only different DiverGates are allowed	while operating
				this.MainViewModel.SetGateS(this.SelectedGateS);

				return true;
			}

			return false;
		}
	}
}
