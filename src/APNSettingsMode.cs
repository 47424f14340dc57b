namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// Where the GSM access point settings come from.
    /// </summary>
    public enum APNSettingsMode
    {
        Automatic,
        UniversalSim,
        Manual
    }
}
