// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Factory), written from the project's callers.
using System.IO;
using Dk.Digst.Digital.Post.Memolib.Writer;

namespace Dk.Digst.Digital.Post.Memolib.Factory
{
    public static class MeMoWriterFactory
    {
        /// <summary>A writer of MeMo XML into the stream; the stream stays open.</summary>
        public static IMeMoWriter CreateWriter(Stream stream) => new MeMoXmlWriter(stream);
    }
}
