using System.ComponentModel;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The GSM radio bands the gateway modem can be programmed with; None is no choice yet.
    /// </summary>
    public enum GSMRadioBand
    {
        [Description("Select a GSM radio-band")]
        None,
        [Description("Europe (900/1800 MHz)")]
        EU,
        [Description("United States (850/1900 MHz)")]
        US
    }
}
