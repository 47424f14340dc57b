using System.Xml.Serialization;

namespace ALTALIX.Diver.GateSConfigurator
{
    /// <summary>
    /// An access point: its address, login, DNS servers, names, plans and usages.
    /// </summary>
    public class apn
    {
        [XmlAttribute("value")]
        public string value { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        [XmlElement("dns")]
        public string[] dns { get; set; }

        [XmlElement("name")]
        public apnName[] name { get; set; }

        [XmlElement("plan")]
        public plan[] plan { get; set; }

        [XmlElement("usage")]
        public usage[] usage { get; set; }
    }
}
