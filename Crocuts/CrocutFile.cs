using System.Reflection;
using System.Xml.Serialization;

namespace Crocuts
{
    /// <summary>
    /// The root of Crocuts.xml. Version starts as the Crocuts assembly's version, which Load
    /// compares with the version read from the file.
    /// </summary>
    public class CrocutFile
    {
        public CrocutFile()
        {
            Version = Assembly.GetAssembly(typeof(CrocutFile)).GetName().Version.ToString();
            Crocuts = new CrocutCollection();
        }

        [XmlAttribute]
        public string Version { get; set; }

        public CrocutCollection Crocuts { get; set; }
    }
}
