using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// The root of serviceproviders.xml, the mobile broadband provider list.
    /// </summary>
    public class serviceproviders
    {
        [XmlElement("country")]
        public country[] country { get; set; }
    }
}
