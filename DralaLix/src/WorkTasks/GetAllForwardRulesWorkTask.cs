/*
 * Reads a customer's forward rules and projects each into a ForwardRule, building new subject,
 * body, file and header objects for the nested parts. A blank Customer becomes "default" first.
 * The list keeps the order the repository returns, because RuleOrder is copied but not used for
 * sorting.
 */
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Types;
using LorveTix.Repositories;

namespace DralaLix.WorkTasks
{
    [Service(typeof (GetAllForwardRulesWorkTask))]
    public class GetAllForwardRulesWorkTask : IWorkTask
    {
        private readonly IForwardRuleRepository forwardRuleRepository;

        /// <summary>
        /// Leaves the repository null, so only an instance built with the other constructor can run
        /// Execute.
        /// </summary>
        public GetAllForwardRulesWorkTask()
        {
        }

        public GetAllForwardRulesWorkTask(IForwardRuleRepository forwardRuleRepository)
        {
            this.forwardRuleRepository = forwardRuleRepository;
        }

        public string Customer { get; set; }
        public List<ForwardRule> ForwardRules { get; set; }

        public void Execute()
        {
            // Customer is overwritten, so after Execute it reads "default" instead of blank.
            if (string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Each nested part keeps null as null instead of becoming an empty object or list, so
            // consumers must check Subject, Body, Files and Headers for null. Mailaddresses and
            // Recipients are assigned as they are, not rebuilt.
            ForwardRules =
                forwardRuleRepository.GetAllByCustomer(Customer)
                    .Select(r => new ForwardRule
                    {
                        Disabled = r.Disabled,
                        Comment = r.Comment,
                        RuleOrder = r.RuleOrder,
                        Mailaddresses = r.Mailaddresses,
                        RuleName = r.RuleName,
                        RuleDescription = r.RuleDescription,
                        From = r.From,
                        FromIsRegEx = r.FromIsRegEx,
                        OriginalFrom = r.OriginalFrom,
                        OriginalFromIsRegEx = r.OriginalFromIsRegEx,
                        Recipients = r.Recipients,
                        RecipientIsRegEx = r.RecipientIsRegEx,
                        Subject = r.Subject != null
                            ? new ForwardRuleSubject
                            {
                                SubjectContent = r.Subject.SubjectContent,
                                SubjectContentException = r.Subject.SubjectContentException,
                                SubjectContentIsRegex = r.Subject.SubjectContentIsRegex
                            }
                            : null,
                        Body = r.Body != null
                            ? new ForwardRuleBody()
                            {
                                BodyContent = r.Body.BodyContent,
                                BodyContentException = r.Body.BodyContentException,
                                BodyContentIsRegex = r.Body.BodyContentIsRegex
                            }
                            : null,
                        Files = r.Files != null
                            ? r.Files.Select(f => new ForwardRuleFile
                            {
                                FileNameException = f.FileNameException,
                                FileContentException = f.FileContentException,
                                FileContent = f.FileContent,
                                FileContentIsRegex = f.FileContentIsRegex,
                                FileName = f.FileName,
                                FileNameIsRegex = f.FileNameIsRegex
                            }).ToList()
                            : null,
                        Headers = r.Headers != null
                            ? r.Headers.Select(h => new ForwardRuleHeader
                            {
                                HeaderValueContentException = h.HeaderValueContentException,
                                HeaderValueContent = h.HeaderValueContent,
                                HeaderName = h.HeaderName,
                                HeaderValueIsRegex = h.HeaderValueIsRegex
                            }).ToList()
                            : null
                    }).ToList();
        }
    }
}
