/*
 * XML round-tripping helpers built on XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;

namespace DorneNia.Extensions
{
    public static class SerializerExtensions
    {
        public static string SerializeObject<T>(this T toSerialize)
        {
            // Uses the runtime type, so a derived object is written as itself; a null argument
            // fails here on GetType.
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        public static T DeserializeObject<T>(this string xmlString)
        {
            // Uses the static T, so the XML must match T's shape.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            using (StringReader textWriter = new StringReader(xmlString))
            {
                return (T)xmlSerializer.Deserialize(textWriter);
            }
        }
    }
}
