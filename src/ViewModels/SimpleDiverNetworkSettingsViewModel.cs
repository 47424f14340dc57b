/*
 * Edits the radio network id of the gateway, reading the current value on activation and writing
 * it on commit together with a channel taken from the application config. The constructor adds a
 * validation that flags NetworkId unless it parses as a 16-bit hexadecimal number. It also reads
 * RadioChannel from AppSettings and throws unless that value is a byte from 11 to 26.
 * ActivateAsync replaces the default "1234" with the value read from the gateway, and CommitAsync
 * parses NetworkId again and sends it with the channel, returning false when the write fails.
 * GetPropertiesOverview exposes only the network id.
 */
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
public class SimpleDiverNetworkSettingsViewModel : Step
{
    private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public override string Header
    {
        get { return "Diver network settings"; }
    }

    public String NetworkId
    {
        get { return networkId; }
        set
        {
            if (value != networkId)
            {
                networkId = value;
                OnPropertyChanged("NetworkId");
            }
        }
    }

    /// <summary>
    /// "1234" is shown until a read in ActivateAsync succeeds; the channel default of 11 is always
    /// replaced by the configured value in the constructor.
    /// </summary>
    private string networkId = "1234";
    private Byte channel = 11;

    public SimpleDiverNetworkSettingsViewModel(MainViewModel mvm)
        : base(mvm)
    {
        // The When predicate returns true for an invalid value: null, or text that
        // Convert.ToUInt16 in base 16 rejects, such as "12345", which overflows, or "1G", which is
        // not hex, while "1A2B" passes.
        AddValidationFor(() => NetworkId)
            .When(() =>
            {
                bool isParsed = false;
                if (NetworkId != null)
                {
                    try
                    {
                        Convert.ToUInt16(NetworkId, 16);
                        isParsed = true;
                    }
                    catch { }
                }
                return !isParsed;
            })
            .Show("Is not a valid hex string (e.g. 1A2B)");

        // The configured channel is checked and stored here: a missing, non-byte or out-of-range
        // value stops construction with an exception.
        byte rc;
        if (!Byte.TryParse(ConfigurationManager.AppSettings["RadioChannel"], out rc))
            throw new ArgumentException("RadioChannel cannot be read from the config or is not off type byte");
        if (rc < 11 || rc > 26)
            throw new ArgumentException("RadioChannels valid range is 11 - 26");
        channel = rc;
    }

    protected override async Task ActivateAsync()
    {
        await base.ActivateAsync();

        // A failed read is only logged, so NetworkId keeps its previous value, and IsBusy is reset
        // in the finally.
        IsBusy = true;

        GetSRParameters networkCommand = new GetSRParameters();
        try
        {
            await networkCommand.ExecuteAsync(MainViewModel.GateS);
            if (networkCommand.ResponseStatus != ResponseStatus.OK)
                throw new Exception("Unable to read");
            // Formats as uppercase hex padded to four digits; for example 26 gives "001A".
            NetworkId = networkCommand.NetworkId.ToString("X").PadLeft(4, '0');
        }
        catch (Exception e)
        {
            log.Error("Error in Activating DiverNetworkSettings", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public override async Task<bool> CommitAsync()
    {
        IsBusy = true;
        // Parsing in base 16 matches the rule the validation checks.
        UInt16 networkId = Convert.ToUInt16(NetworkId, 16);
        try
        {
            // The channel sent is the one from the config.
            var setReg = new SetSRParameters(networkId, channel, "", "");
            // A status other than OK is turned into an exception so it takes the same logging and
            // false-return path as a transport error.
            await setReg.ExecuteAsync(MainViewModel.GateS);
            if (setReg.ResponseStatus != ResponseStatus.OK)
                throw new Exception("Unable to write");

            return true;
        }
        catch (Exception e)
        {
            log.Error("Error in committing a DiverNetworkSettings", e);
            return false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Only the network id is listed; the channel comes from the config and is not shown.
    /// </summary>
    public override Dictionary<string, string> GetPropertiesOverview()
    {
        Dictionary<string, string> res = new Dictionary<string, string>();
        res.Add("NetworkId", NetworkId);
        return res;
    }
}
}
