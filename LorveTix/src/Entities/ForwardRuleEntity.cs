/*
 * Plain Entity Framework entity for a rule row, keyed by rule name then customer, so two customers
 * can each have a rule of the same name. It has at most one body row and one subject row, plus
 * collections of file and header rows that Entity Framework links to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorveTix.Entities
{
    /// <summary>
    /// A forward rule of a customer with its optional body and subject conditions and its file
    /// and header conditions.
    /// </summary>
    public class ForwardRuleEntity
    {
        [Key]
        [Column(Order = 0)]
        public string RuleName { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Customer { get; set; }

        public bool Disabled { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// RuleOrder is a plain int column; nothing in the entity keeps it unique per customer.
        /// </summary>
        public int RuleOrder { get; set; }
        public string From { get; set; }
        public bool FromIsRegEx { get; set; }
        public string OriginalFrom { get; set; }
        public bool OriginalFromIsRegEx { get; set; }
        public string Recipients { get; set; }
        public bool RecipientIsRegEx { get; set; }
        public string Mailaddresses { get; set; }
        public string RuleDescription { get; set; }
        /// <summary>
        /// None of the navigation properties is virtual, so Entity Framework does not lazy-load
        /// them; they stay null unless loaded with Include or fixed up from tracked entities.
        /// </summary>
        public ForwardRuleBodyEntity Body { get; set; }
        public ForwardRuleSubjectEntity Subject { get; set; }
        public ICollection<ForwardRuleFileEntity> Files { get; set; }
        public ICollection<ForwardRuleHeaderEntity> Headers { get; set; }
    }
}
