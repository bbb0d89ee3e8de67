/*
 * Reads and writes one object of type T as an XML file with XmlSerializer; Serialize creates the
 * file or overwrites an existing one.
 */
using System.IO;
using System.Xml.Serialization;

namespace Plugin.Sdk.Serializers
{
    public static class XmlFileSerializer
    {
        public static T Deserialize<T>(string path)
        {
            using var stream = File.OpenRead(path);
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Serialize<T>(T value, string path)
        {
            using var stream = File.Create(path);
            new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }
}
