using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
	/// <summary>
	/// Provides a viewmodel for the view regarding setup of data collection settings such as mode.
	/// </summary>
	public class DataCollectionSettingsViewModel : Step
	{
		/// <summary>
		/// Normal stays the shown default when the device cannot be read.
		/// </summary>
		private DataCollectionMode selectedDataCollectionMode = DataCollectionMode.Normal;

		/// <summary>
		/// Creates a new instance of DataCollectionSettingsViewModel
		/// </summary>
		/// <param name="mvm">A reference to the MainViewModel</param>
		public DataCollectionSettingsViewModel(MainViewModel mvm) : base(mvm)
		{
		}
		
		/// <summary>
		/// Gets and sets the selected data collection mode.
		/// </summary>
		public DataCollectionMode SelectedDataCollectionMode
		{
			get { return this.selectedDataCollectionMode; }
			set
			{
				if (value != this.selectedDataCollectionMode)
				{
					this.selectedDataCollectionMode = value;
					this.OnPropertyChanged("SelectedDataCollectionMode");
				}
			}
		}
		

		/// <summary>
		/// Gets the header of the view.
		/// </summary>
		public override string Header
		{
			get
			{
				return "Data collection settings";
			}
		}

		/// <inheritdoc/>
		protected async override Task ActivateAsync()
		{
			// The base activation runs first, before the device is queried.
			await base.ActivateAsync();

			try
			{
				this.IsBusy = true;

				GetAutoDxtData message = new GetAutoDxtData();

				await message.ExecuteAsync(this.MainViewModel.GateS);

				// Only an Ack response updates the mode; any other status or error is swallowed,
				// and the previous value stays.
				if (message.ResponseStatus == ResponseStatus.Ack)
				{
					this.SelectedDataCollectionMode = message.BaroDataCollectionMode;
				}
				else
				{
					throw new Exception("Unable to read");
				}
			}
			catch {}
			finally
			{
				this.IsBusy = false;
			}
			
		}

		/// <inheritdoc/>
		public async override Task<bool> CommitAsync()
		{
			try
			{
				this.IsBusy = true;

				// Sends the selected mode to the device; only an Ack lets the wizard go on.
				SetAutoDxtData message = new SetAutoDxtData(this.SelectedDataCollectionMode);

				await message.ExecuteAsync(this.MainViewModel.GateS);

				if (message.ResponseStatus == ResponseStatus.Ack)
				{
					return true;
				}
				else
				{
					throw new Exception("Unable to write");
				}
			}
			catch
			{
				return false;
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		/// <inheritdoc/>
		public override Dictionary<string, string> GetPropertiesOverview()
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();

			// Uses the enum name as the summary value.
			properties.Add("DataCollectionMode", this.SelectedDataCollectionMode.ToString ());

			return properties;
		}
	}
}
