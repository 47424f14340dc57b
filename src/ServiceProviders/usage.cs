using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The usage of an access point, such as internet or mms.
    /// </summary>
    public class usage
    {
        [XmlAttribute("type")]
        public string type { get; set; }
    }
}
