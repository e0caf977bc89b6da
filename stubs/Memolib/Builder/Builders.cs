// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib.Builder), written from the project's callers.
// Fluent builders: NewBuilder(), setters that return the builder, Build().
using System;
using System.Collections.Generic;
using System.Text;
using Dk.Digst.Digital.Post.Memolib.Model;
using File = Dk.Digst.Digital.Post.Memolib.Model.File;

namespace Dk.Digst.Digital.Post.Memolib.Builder
{
    /// <summary>
    /// Each builder only stores what its setters receive and creates the model object in Build.
    /// MessageBuilder joins a header and a body and stamps the version values from MeMoXml. The
    /// document builders collect files, and MessageBodyBuilder collects documents, in lists that
    /// are copied to new arrays on every Build, so adding more afterwards does not change an object
    /// already built. FileBuilder works differently: it fills one File from the start and Build
    /// returns that same instance every time, so setters called after Build still change it.
    /// </summary>
    public class MessageBuilder
    {
        private MessageHeader header;
        private MessageBody body;

        public static MessageBuilder NewBuilder() => new MessageBuilder();

        public MessageBuilder MessageHeader(MessageHeader messageHeader) { header = messageHeader; return this; }

        public MessageBuilder MessageBody(MessageBody messageBody) { body = messageBody; return this; }

        public Message Build() => new Message
        {
            MessageHeader = header,
            MessageBody = body,
            memoVersion = MeMoXml.MemoVersion,
            memoSchVersion = MeMoXml.MemoSchVersion
        };
    }

    /// <summary>Build() gives empty (never null) AdditionalDocument/TechnicalDocument arrays.</summary>
    public class MessageBodyBuilder
    {
        private DateTime created;
        private MainDocument mainDocument;
        private readonly List<AdditionalDocument> additional = new List<AdditionalDocument>();
        private readonly List<TechnicalDocument> technical = new List<TechnicalDocument>();

        public static MessageBodyBuilder NewBuilder() => new MessageBodyBuilder();

        public MessageBodyBuilder CreatedDateTime(DateTime createdDateTime) { created = createdDateTime; return this; }

        public MessageBodyBuilder MainDocument(MainDocument document) { mainDocument = document; return this; }

        public MessageBodyBuilder AddAdditionalDocument(AdditionalDocument document) { additional.Add(document); return this; }

        public MessageBodyBuilder AddTechnicalDocument(TechnicalDocument document) { technical.Add(document); return this; }

        public MessageBody Build() => new MessageBody
        {
            createdDateTime = created,
            MainDocument = mainDocument,
            AdditionalDocument = additional.ToArray(),
            TechnicalDocument = technical.ToArray()
        };
    }

    public class MainDocumentBuilder
    {
        private string documentId;
        private readonly List<File> files = new List<File>();

        public static MainDocumentBuilder NewBuilder() => new MainDocumentBuilder();

        public MainDocumentBuilder DocumentID(string id) { documentId = id; return this; }

        public MainDocumentBuilder AddFile(File file) { files.Add(file); return this; }

        public MainDocument Build() => new MainDocument { mainDocumentID = documentId, File = files.ToArray() };
    }

    public class AdditionalDocumentBuilder
    {
        private readonly List<File> files = new List<File>();

        public static AdditionalDocumentBuilder NewBuilder() => new AdditionalDocumentBuilder();

        public AdditionalDocumentBuilder AddFile(File file) { files.Add(file); return this; }

        public AdditionalDocument Build() => new AdditionalDocument { File = files.ToArray() };
    }

    public class TechnicalDocumentBuilder
    {
        private readonly List<File> files = new List<File>();

        public static TechnicalDocumentBuilder NewBuilder() => new TechnicalDocumentBuilder();

        public TechnicalDocumentBuilder AddFile(File file) { files.Add(file); return this; }

        public TechnicalDocument Build() => new TechnicalDocument { File = files.ToArray() };
    }

    public class FileBuilder
    {
        private readonly File file = new File();

        public static FileBuilder NewBuilder() => new FileBuilder();

        public FileBuilder Language(string language) { file.language = language; return this; }

        public FileBuilder EncodingFormat(string encodingFormat) { file.encodingFormat = encodingFormat; return this; }

        public FileBuilder Filename(string filename) { file.filename = filename; return this; }

        public FileBuilder Content(byte[] content) { file.content = content; return this; }

        public File Build() => file;
    }

    /// <summary>Builds File.content: the base64 text kept as its ASCII bytes.</summary>
    public class FileContentBuilder
    {
        private string base64;

        public static FileContentBuilder NewBuilder() => new FileContentBuilder();

        public FileContentBuilder Base64Content(string base64Content) { base64 = base64Content; return this; }

        public byte[] Build() => Encoding.ASCII.GetBytes(base64 ?? string.Empty);
    }
}
