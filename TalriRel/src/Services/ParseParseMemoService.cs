/*
 * Parses a MeMo stream with memolib's parser and a stream-processor visitor, and returns the
 * single Message it collects, or null when none is produced.
 */
using System.IO;
using DorneNia.Container;
using Dk.Digst.Digital.Post.Memolib.Model;
using Dk.Digst.Digital.Post.Memolib.Parser;
using Dk.Digst.Digital.Post.Memolib.Util;
using Dk.Digst.Digital.Post.Memolib.Visitor;
using TalriRel.Services.Interfaces;

namespace TalriRel.Services
{
    [Service(typeof(IParseMemoService))]
    public class ParseParseMemoService : IParseMemoService
    {
        public Message ParseMemoHeader(Stream memoStream)
        {
            Message result = null;
            IMeMoParser parser = MeMoParserFactory.CreateParser(memoStream, true);
            IMeMoStreamProcessorVisitor<Message> processor = MeMoStreamVisitorFactory.CreateProcessor<Message>();
            // Traverse drives the visitor over the whole stream; the result is read only after
            // this call returns.
            parser.Traverse([processor]);

            // GetSingleResult returns an Optional. When it is empty, result stays null, so callers
            // must check for null.
            Optional<Message> memoHeaderOptional = processor.GetSingleResult();
            if (memoHeaderOptional.IsPresent())
            {
                result = memoHeaderOptional.Get();
            }

            return result;
        }
    }
}
