namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// A mobile network provider.
    /// </summary>
    public class provider
    {
        public string name { get; set; }

        public gsm gsm { get; set; }
    }
}
