using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Crocuts
{
    /// <summary>
    /// Two crocuts are equal when they hold the same values in the file, targets and recent
    /// arguments included: both are compared as the XML that Save writes for them.
    /// </summary>
    public class CrocutComparer : IEqualityComparer<Crocut>
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Crocut));

        public static CrocutComparer Default { get; } = new CrocutComparer();

        public bool Equals(Crocut x, Crocut y)
        {
            return ToXml(x) == ToXml(y);
        }

        public int GetHashCode(Crocut obj)
        {
            return ToXml(obj).GetHashCode();
        }

        private static string ToXml(Crocut crocut)
        {
            if (crocut == null)
            {
                return null;
            }

            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, crocut);
                return writer.ToString();
            }
        }
    }
}
