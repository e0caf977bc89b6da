// Stand-in for the MeMo library (Dk.Digst.Digital.Post.Memolib), written from the project's callers.
// The XML names the writer, the parser and the model share.
namespace Dk.Digst.Digital.Post.Memolib
{
    public static class MeMoXml
    {
        /// <summary>XML namespace of the MeMo elements.</summary>
        public const string Namespace = "https://DigitalPost.dk/MeMo-1";

        /// <summary>Prefix the writer gives that namespace.</summary>
        public const string Prefix = "memo";

        /// <summary>Values MessageBuilder puts into Message.memoVersion / memoSchVersion.</summary>
        public const decimal MemoVersion = 1.1m;
        public const string MemoSchVersion = "1.1.0";
    }
}
