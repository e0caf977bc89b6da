// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Parser), written from the project's callers.
// Reads MeMo XML (as MeMoWriterFactory writes it) and feeds its elements to visitors.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dk.Digst.Digital.Post.Memolib.Visitor;

namespace Dk.Digst.Digital.Post.Memolib.Parser
{
    public interface IMeMoParser
    {
        /// <summary>Hands every element, in document order, to each visitor. An empty stream visits nothing.</summary>
        void Traverse(IEnumerable<IMeMoStreamVisitor> visitors);
    }

    public static class MeMoParserFactory
    {
        /// <summary>
        /// validate: the document must be a MeMo Message (root element Message in the MeMo namespace),
        /// otherwise Traverse throws an XmlException.
        /// </summary>
        public static IMeMoParser CreateParser(Stream stream, bool validate) => new MeMoXmlParser(stream, validate);
    }

    internal class MeMoXmlParser : IMeMoParser
    {
        private static readonly XName MessageName = XName.Get("Message", MeMoXml.Namespace);

        private readonly Stream stream;
        private readonly bool validate;

        public MeMoXmlParser(Stream stream, bool validate)
        {
            this.stream = stream;
            this.validate = validate;
        }

        public void Traverse(IEnumerable<IMeMoStreamVisitor> visitors)
        {
            string text = new StreamReader(stream).ReadToEnd();
            if (string.IsNullOrWhiteSpace(text)) return;

            XDocument document = XDocument.Parse(text);
            if (validate && document.Root.Name != MessageName)
                throw new XmlException($"Not a MeMo message: root element {document.Root.Name}");

            var visitorList = visitors.ToList();
            foreach (XElement element in document.Root.DescendantsAndSelf())
            {
                foreach (var visitor in visitorList)
                {
                    visitor.VisitElement(element);
                }
            }
        }
    }
}
