/*
 * Row of ForwardRuleEntity.Headers: one header name with a value condition, exception text and
 * regex flag.
 */
namespace LorveTix.Entities
{
    public class ForwardRuleHeaderEntity
    {
        public int Id { get; set; }
        public string HeaderName { get; set; }
        public string HeaderValueContent { get; set; }
        public string HeaderValueContentException { get; set; }
        public bool HeaderValueIsRegex { get; set; }
    }
}
