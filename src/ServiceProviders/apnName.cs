using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// A name of an access point.
    /// </summary>
    public class apnName
    {
        [XmlText]
        public string Value { get; set; }
    }
}
