using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// A country of the provider list, by its code.
    /// </summary>
    public class country
    {
        [XmlAttribute("code")]
        public string code { get; set; }

        [XmlElement("provider")]
        public provider[] provider { get; set; }
    }
}
