using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The GSM part of a provider, with its access points.
    /// </summary>
    public class gsm
    {
        [XmlElement("apn")]
        public apn[] apn { get; set; }
    }
}
