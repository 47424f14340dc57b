/*
 * Lets the user view and change the network ID, channel and keys held by the gate in
 * MainViewModel.GateS, as one step of the Step sequence. ActivateAsync first resets every field to
 * defaults, then overwrites the channel and network ID with what a GetSRParameters read returns;
 * keys are never read back. CommitAsync parses the hex network ID and sends a SetSRParameters
 * message, which carries the channel and keys only when AdvanceMode is on. GetPropertiesOverview
 * supplies the name/value pairs that the finish step writes into the saved configuration file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using log4net;
using System.Reflection;
using System.Net.Sockets;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public class DiverNetworkSettingsViewModel : Step
    {
        /// <summary>
        /// Logger named after this class; read and write failures are only logged here, not
        /// rethrown.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Held as the hex text the user types; it is converted to a ushort only when committing.
        /// </summary>
        private string networkId = "1234";
        /// <summary>
        /// When false, the channel is not validated, sent or listed in the overview, and the keys
        /// are not sent.
        /// </summary>
        private bool advanceMode = false;
        private byte channel = 11;
        private string oldKey = String.Empty;
        private string newKey = String.Empty;

        public DiverNetworkSettingsViewModel(MainViewModel mvm)
            : base(mvm)
        {
            // The channel check applies only in advance mode, so an out-of-range channel does not
            // block the step while only the network ID is being changed; 10 or 27 fail, while 11
            // and 26 pass.
            AddValidationFor(() => this.Channel)
                .When(() => this.AdvanceMode
                    && (this.Channel < 11 || this.Channel > 26))
                .Show("Valid range is 11 - 26");

            // Flags an error when the text is null or cannot be parsed as a base-16 value that
            // fits in 16 bits: "1A2B" parses to 6699 and passes, "12345" exceeds 0xFFFF and fails,
            // and "XYZ" fails.
            AddValidationFor(() => this.NetworkId)
                .When(() => 
                {
                    bool isValid = false;

                    if (this.NetworkId != null)
                    {
                        try
                        {
                            System.Convert.ToUInt16(this.NetworkId, 16);
                            isValid = true;
                        }
                        catch
                        {}
                    }

                    // When must return true to flag an error, so the parse result is inverted.
                    return !isValid;
                })
                .Show("Is not a valid hex string (e.g. 1A2B)");
        }

        protected override async Task ActivateAsync()
        {
            try
            {
                await base.ActivateAsync();

                // Try and read the configuration from the gate
                this.IsBusy = true;

                // Defaults are applied before the read so that a failed read leaves known values
                // rather than those from an earlier visit.
                this.NetworkId = (0x1234).ToString("X").PadLeft(4, '0');
                this.Channel = 11;
                this.OldKey = String.Empty;     // Empty as the old key is not saved on the Gate
                this.NewKey = String.Empty;     // Empty as the new key is not saved on the Gate

                GetSRParameters message = new GetSRParameters();
                try
                {
                    // Any failure, including a non-OK status, jumps to the catch below and leaves
                    // the defaults set above in place; activation itself does not fail.
                    await message.ExecuteAsync(this.MainViewModel.GateS);
                    if (message.ResponseStatus != ResponseStatus.OK)
                        throw new Exception("Unable to read");

                    this.Channel        = message.Channel;
                    // Formatted as uppercase hex padded to four digits, e.g. 26 becomes "1A" and
                    // then "001A", which is the form the NetworkId validation accepts.
                    this.NetworkId      = message.NetworkId.ToString("X").PadLeft(4, '0');
                }
                catch (Exception ex)
                {
                    log.Error("Error in Activating DiverNetworkSettings", ex);
                }
            }
            finally
            {
                // Runs even if the base activation throws, so the busy flag does not stay set.
                this.IsBusy = false;
            }
        }

        public override async Task<bool> CommitAsync()
        {
            try
            {
                this.IsBusy = true;

                // Parses the same way as the NetworkId validation, e.g. "001A" gives 26. This call
                // sits outside the inner try, so an exception here propagates to the caller
                // instead of producing false.
                ushort NetWorkIdTemp = System.Convert.ToUInt16(this.NetworkId, 16);  //HEXA TO INT UShort

                SetSRParameters message = null;

                // Advance mode sends the channel and both keys; otherwise the message carries the
                // network ID alone.
                if (this.AdvanceMode)
                {
                    message = new SetSRParameters(NetWorkIdTemp, Channel, OldKey, NewKey);
                }
                else
                {
                    message = new SetSRParameters(NetWorkIdTemp);
                }

                try
                {
                    await message.ExecuteAsync(this.MainViewModel.GateS);
                    if (message.ResponseStatus != ResponseStatus.OK)
                        throw new Exception("Unable to write");
                    // True only when the gate answers OK; a thrown exception or any other status
                    // is logged and reported as false.
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error("Error in committing a DiverNetworkSettings", ex);
                    return false;
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public override string Header
        {
            get
            {
                return "Diver-DXT network settings";
            }
        }

        public string NetworkId
        {
            get
            {
                return this.networkId;
            }
            set
            {
                if (value != this.networkId)
                {
                    this.networkId = value;
                    this.OnPropertyChanged("NetworkId");
                }
            }
        }

        public bool AdvanceMode
        {
            get
            {
                return this.advanceMode;
            }
            set
            {
                if (value != this.advanceMode)
                {
                    this.advanceMode = value;
                    this.OnPropertyChanged("AdvanceMode");
                }
            }
        }

        public byte Channel
        {
            get
            {
                return this.channel;
            }
            set
            {
                if (value != this.channel)
                {
                    this.channel = value;
                    this.OnPropertyChanged("Channel");
                }
            }
        }

        public string OldKey
        {
            get
            {
                return this.oldKey;
            }
            set
            {
                if (value != this.oldKey)
                {
                    this.oldKey = value;
                    this.OnPropertyChanged("OldKey");
                }
            }
        }

        public string NewKey
        {
            get
            {
                return this.newKey;
            }
            set
            {
                if (value != this.newKey)
                {
                    this.newKey = value;
                    this.OnPropertyChanged("NewKey");
                }
            }
        }

        public override Dictionary<string, string> GetPropertiesOverview()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // The network ID is always listed; the channel and masked keys appear only in advance
            // mode, matching what CommitAsync sends.
            dictionary.Add("NetworkId", this.NetworkId);
            
            if (this.AdvanceMode)
            {
                dictionary.Add("Channel", this.Channel.ToString());
                dictionary.Add("OldKey", "********");       // The keys themselves are not saved to the file.
                dictionary.Add("NewKey", "********");
            }

            return dictionary;
        }
    }
}
