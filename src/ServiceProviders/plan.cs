using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The plan of an access point, such as prepaid or postpaid.
    /// </summary>
    public class plan
    {
        [XmlAttribute("type")]
        public string type { get; set; }
    }
}
