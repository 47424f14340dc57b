/*
 * Loads read-only device information from the gateway held in MainViewModel.GateS each time the
 * step is activated, and returns it as label/value pairs for an overview. ActivateAsync first
 * clears the shown values and then reads them in a fixed order: hardware and software versions,
 * then battery level, then the radio firmware through a raw AT frame sent in data mode. The first
 * failure is logged and skips every read after it, so those fields keep their cleared values.
 * GetPropertiesOverview only reads the current properties, so its result depends on how far the
 * last activation got.
 */
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.GateSConfigurator.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
public class DiagnosticViewModel : Step
{
    private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public override string Header { get { return "Device information"; } }

    private string serialNumber = string.Empty;
    /// <summary>
    /// Each setter here raises change notification only when the new value differs from the stored
    /// one, so assigning the same value again is silent.
    /// </summary>
    public string SerialNumber
    {
        get { return serialNumber; }
        set
        {
            if (value != serialNumber)
            {
                serialNumber = value;
                OnPropertyChanged(() => SerialNumber);
            }
        }
    }
    private string dgFirmware = string.Empty;
    public string DGFirmware
    {
        get { return dgFirmware; }
        set
        {
            if (value != dgFirmware)
            {
                dgFirmware = value;
                OnPropertyChanged(() => DGFirmware);
            }
        }
    }
    private string dgHardware = string.Empty;
    public string DGHardware
    {
        get { return dgHardware; }
        set
        {
            if (value != dgHardware)
            {
                dgHardware = value;
                OnPropertyChanged(() => DGHardware);
            }
        }
    }
    /// <summary>
    /// Zero is the cleared value that ActivateAsync sets before reading the battery.
    /// </summary>
    private Byte batteryLevel = 0;
    public Byte BatteryLevel
    {
        get { return batteryLevel; }
        set
        {
            if (value != batteryLevel)
            {
                batteryLevel = value;
                OnPropertyChanged(() => BatteryLevel);
            }
        }
    }
    private string srFirmware = string.Empty;
    public string SRFirmware
    {
        get { return srFirmware; }
        set
        {
            if (value != srFirmware)
            {
                srFirmware = value;
                OnPropertyChanged(() => SRFirmware);
            }
        }
    }

    public DiagnosticViewModel(MainViewModel mvm) : base(mvm) { }

    protected override async Task ActivateAsync()
    {
        await base.ActivateAsync();
            
        // IsBusy is reset in the outer finally, so it goes back to false whether the reads succeed
        // or fail.
        IsBusy = true;
        // The serial number is taken from the gateway object rather than from a command, so it is
        // shown even when every read below fails.
        SerialNumber = MainViewModel.GateS.SerialNumber;
        // Clearing these before reading keeps values from an earlier activation from remaining on
        // screen when a read fails.
        DGFirmware = string.Empty;
        DGHardware = string.Empty;
        BatteryLevel = 0;
        SRFirmware = string.Empty;

        try
        {
            // This catch logs and swallows every exception, so activation does not throw from
            // here; the outer try exists only to reset IsBusy.
            try
            {
                GetHWSRVersion getHWSRResponseCommand = new GetHWSRVersion();
                log.Info(String.Format("[Activate] Getting version parameters"));
                await getHWSRResponseCommand.ExecuteAsync(MainViewModel.GateS);
                if (getHWSRResponseCommand.ResponseStatus != ResponseStatus.OK)
                {
                    log.Error(string.Format("[Activate] Failed to load the version parameters: {0}", getHWSRResponseCommand.ResponseStatus));
                    // Throwing here skips the battery and radio reads, which keep their cleared
                    // values.
                    throw new Exception("Unable to read");
                }
                DGFirmware = getHWSRResponseCommand.SoftwareVersion;
                DGHardware = getHWSRResponseCommand.HardwareVersion;
                log.Info(String.Format("[Activate] FW: {0} HW: {1}", DGFirmware, DGHardware));

                GetBatteryLevel getBatteryCommand = new GetBatteryLevel();
                log.Info(String.Format("[Activate] Getting battery parameters"));
                await getBatteryCommand.ExecuteAsync(MainViewModel.GateS);
                if (getBatteryCommand.ResponseStatus != ResponseStatus.OK)
                {
                    log.Error(string.Format("[Activate] Failed to load the batery parameters: {0}", getBatteryCommand.ResponseStatus));
                    throw new Exception("Unable to read");
                }
                BatteryLevel = getBatteryCommand.Level;
                log.Info(String.Format("[Activate] Battery {0}", BatteryLevel));

                UARTFrame getSRFirmwareResponse = null;
                log.Info(String.Format("[Activate] Getting radio parameters"));
                // The write and read for the radio happen inside RunAsync; the response is stored
                // in a captured local and checked after RunAsync completes.
                await RunAsync(() =>
                    {
                        // The AT frame only goes out in data mode; afterwards the gateway is
                        // always put back into command mode so later commands work, also when
                        // the write or the read throws.
                        try
                        {
                            if (MainViewModel.GateS.Mode != DiverGateMode.DataMode)
                                MainViewModel.GateS.SetMode(DiverGateMode.DataMode);
                            UARTFrame frame = new UARTFrame(UartFrameType.ATCommand, "0000000000000000", new Byte[] { (Byte)'G' });
                            MainViewModel.GateS.Write(frame.Serialize());
                            getSRFirmwareResponse = MainViewModel.GateS.ReadDataModeResponse(returnAddress: false);
                        }
                        finally
                        {
                            MainViewModel.GateS.SetMode(DiverGateMode.CommandMode);
                        }
                    });

                // A null response is turned into an exception so it takes the same logging path as
                // the other failures.
                if (getSRFirmwareResponse == null)
                    throw new Exception("No response");

                if (getSRFirmwareResponse.FrameType != UartFrameType.HayesResponse)
                    throw new Exception(String.Format("HayesResponse was excepted but the frametype was {0}", getSRFirmwareResponse.FrameType));
                // Byte 0 of the payload is the result code, and only 0 is accepted as success.
                if (getSRFirmwareResponse.Payload[0] != 0)
                    throw new Exception("Hayes response result was not succes");
                // The bytes after the result code are read as ASCII; for example a payload of 0,
                // '1', '.', '2' gives "1.2".
                SRFirmware = Encoding.ASCII.GetString(getSRFirmwareResponse.Payload, 1, getSRFirmwareResponse.Payload.Length - 1);
                log.Info(String.Format("[Activate] radio version: {0}", SRFirmware));
            }
            catch (Exception e)
            {
                log.Error("Error in loading the diagnostic information", e);
            }
        } finally {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds a new dictionary on each call with five fixed labels; the battery level is written in
    /// decimal, so an unread level shows "0".
    /// </summary>
    public override Dictionary<string, string> GetPropertiesOverview()
    {
        Dictionary<string, string> res = new Dictionary<string, string>();
        res.Add("Serial number", SerialNumber);
        res.Add("Diver-Gate Firmware", DGFirmware);
        res.Add("Hardware", DGHardware);
        res.Add("Battery Level", BatteryLevel.ToString());
        res.Add("Radio Firmware", SRFirmware);
        return res;
    }
}
}
