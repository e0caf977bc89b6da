// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Visitor), written from the project's callers.
// The parser hands every element of a MeMo document, in document order, to each visitor; a processor
// visitor turns the elements that carry its model type (Message, MessageHeader, File, ...) into objects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dk.Digst.Digital.Post.Memolib.Util;

namespace Dk.Digst.Digital.Post.Memolib.Visitor
{
    public interface IMeMoStreamVisitor
    {
        void VisitElement(XElement element);
    }

    public interface IMeMoStreamProcessorVisitor<T> : IMeMoStreamVisitor
    {
        /// <summary>The one element of type T met; empty when none was met; throws when there were several.</summary>
        Optional<T> GetSingleResult();
    }

    public static class MeMoStreamVisitorFactory
    {
        public static IMeMoStreamProcessorVisitor<T> CreateProcessor<T>() where T : class => new MeMoStreamProcessorVisitor<T>();
    }

    internal class MeMoStreamProcessorVisitor<T> : IMeMoStreamProcessorVisitor<T> where T : class
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        private readonly XName elementName = XName.Get(typeof(T).Name, MeMoXml.Namespace);
        private readonly List<T> results = new List<T>();

        public void VisitElement(XElement element)
        {
            if (element.Name != elementName) return;
            var serializer = Serializers.GetOrAdd(typeof(T), t => new XmlSerializer(t, new XmlRootAttribute(t.Name) { Namespace = MeMoXml.Namespace }));
            using (var reader = element.CreateReader())
            {
                results.Add((T)serializer.Deserialize(reader));
            }
        }

        public Optional<T> GetSingleResult()
        {
            if (results.Count > 1) throw new InvalidOperationException($"{results.Count} {typeof(T).Name} elements found, expected one");
            return results.Count == 1 ? Optional<T>.Of(results[0]) : Optional<T>.Empty();
        }
    }
}
