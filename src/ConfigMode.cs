namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The wizard's modes; Basic is the radio settings step's own sub-mode.
    /// </summary>
    public enum ConfigMode
    {
        Simple,
        Advanced,
        GSMRadioBand,
        Basic
    }
}
