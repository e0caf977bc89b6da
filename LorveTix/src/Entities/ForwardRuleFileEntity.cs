/*
 * Row of ForwardRuleEntity.Files holding a name condition and a content condition, each with
 * exception text and regex flag.
 */
namespace LorveTix.Entities
{
    public class ForwardRuleFileEntity
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public string FileNameException { get; set; }
        public bool FileNameIsRegex { get; set; }
        public string FileContent { get; set; }
        public string FileContentException { get; set; }
        public bool FileContentIsRegex { get; set; }
    }
}
