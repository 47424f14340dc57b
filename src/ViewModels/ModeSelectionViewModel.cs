using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ALTALIX.Diver;
using ALTALIX.Diver.GateSConfigurator.Utilities;


namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    /// <summary>
    /// The view model for the mode selection screen.
    /// </summary>
    public class ModeSelectionViewModel : Step
    {
        #region Fields
        /// <summary>
        /// The selected config mode.
        /// </summary>
        private ConfigMode selectedConfigMode;
        #endregion

        #region Properties  
        /// <summary>
        /// Gets the header to be used by the <see cref="Step" />when rendering its title in the UI.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public override string Header { get { return "Mode selection config tool"; } }

        /// <summary>
        /// Gets or sets the selected config mode.
        /// </summary>
        public ConfigMode SelectedConfigMode 
        { 
            get
            {
                return selectedConfigMode;
            }
            set
            {
                // The change notification is raised only when the value actually differs, so bound
                // views are not refreshed needlessly.
                if (value != selectedConfigMode)
                {
                    selectedConfigMode = value;
                    OnPropertyChanged(() => this.SelectedConfigMode);
                }
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor for the <see cref="ModeSelectionViewModel" /> class.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        public ModeSelectionViewModel(MainViewModel mainViewModel)
            : base(mainViewModel)
        {
        }
        #endregion

        #region Methods  
        /// <summary>
        /// Commits the selected config mode to the main view model.
        /// </summary>
        /// <returns>A <see cref="Task{Boolean}" /> whose result is always <see langword="true" />.</returns>
        public override async Task<bool> CommitAsync()
        {
            // The selection is copied to the main view model without any check, so the default
            // enum value is accepted as well. The result is always true, so this step never holds
            // the wizard back.
            this.MainViewModel.ConfigMode = this.SelectedConfigMode;
            return true;
        } 
        
        /// <summary>
        /// Gets the general properties as a dictionary. The key is the name of the property; the value the value of the property.
        /// </summary>
        /// <returns>The general properties as a dictionary</returns>
        public override Dictionary<string, string> GetPropertiesOverview()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // The value is stored as the enum member name under a fixed key, for display in the
            // overview.
            properties.Add("SelectedConfigMode", this.SelectedConfigMode.ToString());
            return properties;
        }
        #endregion
    }
}
