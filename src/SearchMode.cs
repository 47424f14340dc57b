namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// How the connection step finds the Diver-Gate(S).
    /// </summary>
    public enum SearchMode
    {
        Automatic,
        Manual
    }
}
