/*
 * Row that ForwardRuleEntity.Subject points to; Entity Framework makes Id its key by convention.
 */
namespace LorveTix.Entities
{
    public class ForwardRuleSubjectEntity
    {
        public int Id { get; set; }
        public string SubjectContent { get; set; }
        public string SubjectContentException { get; set; }
        public bool SubjectContentIsRegex { get; set; }
    }
}
