/*
 * Row that ForwardRuleEntity.Body points to; Entity Framework makes Id its key by naming
 * convention.
 */
namespace LorveTix.Entities
{
    public class ForwardRuleBodyEntity
    {
        public int Id { get; set; }
        public string BodyContent { get; set; }
        public string BodyContentException { get; set; }
        public bool BodyContentIsRegex { get; set; }
    }
}
