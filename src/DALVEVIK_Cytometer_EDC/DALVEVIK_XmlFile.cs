/*
 * Reads and writes one object as an XML file through XmlSerializer. The command set file and the
 * hardware configuration files share it. Reading throws on a missing or malformed file.
 */
using System.IO;
using System.Xml.Serialization;

namespace DALVEVIK_Cytometer_EDC
{
    internal static class DALVEVIK_XmlFile
    {
        public static T Read<T>(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Write<T>(string path, T value)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
