// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib writer), written from the project's callers.
// Serialises a Message as MeMo XML (UTF-8 without BOM) into the given stream and leaves the stream open.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dk.Digst.Digital.Post.Memolib.Model;

namespace Dk.Digst.Digital.Post.Memolib.Writer
{
    public interface IMeMoWriter
    {
        void Write(Message message);
    }

    public class MeMoXmlWriter : IMeMoWriter
    {
        internal static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Message));

        private readonly Stream stream;

        public MeMoXmlWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void Write(Message message)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(MeMoXml.Prefix, MeMoXml.Namespace);
            using (var writer = XmlWriter.Create(stream, settings))
            {
                Serializer.Serialize(writer, message, namespaces);
            }
            stream.Flush();
        }
    }
}
