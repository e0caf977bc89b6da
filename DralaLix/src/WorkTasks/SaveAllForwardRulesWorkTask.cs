/*
 * Replaces one customer's forward rules with a validated list. Execute defaults the customer, then
 * ValidateRules reads the rule limit through GetAllSystemParametersWorkTask, checks each rule's
 * fields in list order, and finally checks that names and orders are unique. Any failure throws
 * before DeleteByCustomer, and a null ForwardRules throws on its Count there too. Only after
 * validation are the stored rules deleted, the mapped entities inserted in RuleOrder order, and
 * the database update time stamped. Customer and ForwardRules must be set before Execute is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneNia.Container;
using DorneNia.Extensions;
using DorneNia.Types;
using LorveTix.Repositories;
using LorveTix.Entities;
using DorneNia.EnumTypes;
using LorveTix.Services;
using SyraVan.Crypto;
using DorneNia.Validation;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// Validates, then replaces every forward rule of one customer. Stored orders are renumbered
    /// from zero.
    /// </summary>
    [Service(typeof(SaveAllForwardRulesWorkTask))]
    public class SaveAllForwardRulesWorkTask : IWorkTask
    {
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;
        private readonly IForwardRuleRepository forwardRuleRepository;
        private readonly ISystemParameterRepository systemParameterRepository;
        /// <summary>
        /// Used only to build the GetAllSystemParametersWorkTask that reads the rule limit,
        /// together with cryptoService.
        /// </summary>
        private readonly IRootPassword rootPassword;
        private readonly ICryptoService cryptoService;
        /// <summary>
        /// Leaves all five fields null.
        /// </summary>
        public SaveAllForwardRulesWorkTask()
        {
        }
        public SaveAllForwardRulesWorkTask(IDatabaseUpdateRepository databaseUpdateRepository, IForwardRuleRepository forwardRuleRepository, ISystemParameterRepository systemParameterRepository, IRootPassword rootPassword, ICryptoService cryptoService)
        {
            this.databaseUpdateRepository = databaseUpdateRepository;
            this.forwardRuleRepository = forwardRuleRepository;
            this.systemParameterRepository = systemParameterRepository;
            this.rootPassword = rootPassword;
            this.cryptoService = cryptoService;
        }
        public string Customer { get; set; }

        public List<ForwardRule> ForwardRules {get;set;}
        /// <summary>
        /// The steps run in a fixed order: default the customer, validate, delete, insert, then
        /// stamp the update time.
        /// </summary>
        public void Execute()
        {
            // A null, empty or blank customer falls back to "default".
            if(string.IsNullOrWhiteSpace(Customer))
            {
                Customer = "default";
            }

            // Validation runs before the delete, so a rejected set leaves the stored rules
            // untouched.
            ValidateRules();
            
            // Every stored rule of this customer goes, including ones whose names reappear in the
            // new list, so the insert loop below rebuilds the full set.
            forwardRuleRepository.DeleteByCustomer(Customer);
            
            // Rules are sorted by the incoming RuleOrder and then renumbered from zero. For
            // example, orders 5, 10 and 20 are stored as 0, 1 and 2.
            int order = 0;
            // The incoming list itself is not reordered. Only the stored RuleOrder values change,
            // and validation has already made every RuleOrder distinct.
            foreach(var f in ForwardRules.OrderBy(r => r.RuleOrder))
            {
                // Null Body, Subject, Files and Headers stay null. They are not stored as empty
                // objects or lists.
                forwardRuleRepository.Insert(new ForwardRuleEntity { RuleOrder = order++, Customer = Customer, Disabled = f.Disabled,
                                                                     Comment = f.Comment, Mailaddresses = f.Mailaddresses, RuleName = f.RuleName,
                                                                     RuleDescription = f.RuleDescription,From=f.From,FromIsRegEx=f.FromIsRegEx,OriginalFrom=f.OriginalFrom,
                                                                     OriginalFromIsRegEx=f.OriginalFromIsRegEx,
                                                                     Recipients=f.Recipients,RecipientIsRegEx=f.RecipientIsRegEx,
                                                                     Body=f.Body == null ? null : new ForwardRuleBodyEntity
                                                                    {
                                                                        BodyContent= f.Body.BodyContent,
                                                                        BodyContentException=f.Body.BodyContentException,
                                                                        BodyContentIsRegex=f.Body.BodyContentIsRegex
                                                                    },
                                                                    Subject=f.Subject == null ? null : new ForwardRuleSubjectEntity
                                                                    {
                                                                        SubjectContent= f.Subject.SubjectContent,
                                                                        SubjectContentException=f.Subject.SubjectContentException,
                                                                        SubjectContentIsRegex=f.Subject.SubjectContentIsRegex
                                                                    },
                                                                    Files = f.Files == null ? null : f.Files.Select(file => new ForwardRuleFileEntity{ FileNameException = file.FileNameException, FileContentException= file.FileContentException,
                                                                                                                                                             FileContent =file.FileContent, FileContentIsRegex= file.FileContentIsRegex,
                                                                                                                                                             FileName = file.FileName, FileNameIsRegex = file.FileNameIsRegex}).ToList(),
                                                                    Headers = f.Headers == null ? null : f.Headers.Select(h => new ForwardRuleHeaderEntity { HeaderValueContentException = h.HeaderValueContentException,
                                                                                                                                                             HeaderValueContent = h.HeaderValueContent,
                                                                                                                                                             HeaderName = h.HeaderName,
                                                                                                                                                             HeaderValueIsRegex = h.HeaderValueIsRegex
                                                                                                                                                             }).ToList()
                                                                   });
            }

            // Marks the database as changed only after every rule has been inserted.
            databaseUpdateRepository.UpdateLatest(Time.Now());
        }

        private void ValidateRules()
        {
            /* Get max number  */
            var sysParamWorkTask = new GetAllSystemParametersWorkTask(systemParameterRepository, rootPassword, cryptoService) { Customer = Customer };
            // The task is given the already defaulted customer. Execute fills Parameters, which
            // the next statement searches; First throws if no parameter of that type is present.
            sysParamWorkTask.Execute();
            // The ForwardRuleMaxNumbers parameter must exist and be an integer, or this throws. A
            // negative value means no limit, and 0 allows no rules.
            var max = int.Parse(sysParamWorkTask.Parameters.First(p => p.SystemParameterType == SystemParameterType.ForwardRulesMaxLimit).Value);
            // For example, with a limit of 10 and 11 rules this throws "Max number of allowed
            // rules (10) exceeded: 11", while a limit of -1 skips the check.
            if(max >= 0 && ForwardRules.Count > max)
            {
                throw new Exception($"Max number of allowed rules ({max}) exceeded: {ForwardRules.Count}");
            }


            // Rules are checked in list order, not RuleOrder order, and the first failing check
            // throws, so only one error is reported per call.
            foreach(var rule in ForwardRules)
            {
                // A blank name is rejected here, which is why the later ToLower on RuleName cannot
                // meet a null.
                if(string.IsNullOrWhiteSpace(rule.RuleName))
                {
                    throw new Exception("RuleName must be specified");
                }
                // An empty address list is rejected. The message is left as it stands.
                if(string.IsNullOrWhiteSpace(rule.Mailaddresses))
                {
                    throw new Exception("For rule type Attachment both ItemName and ItemContent must be specified: " + rule.RuleName);
                }

                // Each piece between ';' separators is validated untrimmed. A value of only
                // separators, such as ";;", yields no pieces and passes this check.
                if(rule.Mailaddresses.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Any(add => !EmailValidation.IsValid(add)))
                {
                    throw new Exception("Mailaddresses must contain at least one mail address or multiple addresses separated by ';' : " + rule.RuleName);
                }
                // Regex recipients are stored without any address check.
                if(!string.IsNullOrWhiteSpace(rule.Recipients) && !rule.RecipientIsRegEx)
                {
                    // Recipients uses the same ';' splitting as Mailaddresses, but only when it is
                    // non-blank and not flagged as a regex; a blank value is allowed.
                    if(rule.Recipients.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Any(s => !EmailValidation.IsValid(s)))
                    {
                        throw new Exception("Recipients must be valid email addresses separated by ';' : " + rule.RuleName);
                    }
                }
                // From is checked as one address with no ';' splitting. A blank From or a regex
                // From skips the check.
                if(!rule.FromIsRegEx && !string.IsNullOrWhiteSpace(rule.From) && !EmailValidation.IsValid(rule.From))
                {
                    throw new Exception("From must be a valid email address if specified : " + rule.RuleName);
                }

                // OriginalFrom follows the same rule as From, with its own regex flag.
                if(!rule.OriginalFromIsRegEx && !string.IsNullOrWhiteSpace(rule.OriginalFrom) && !EmailValidation.IsValid(rule.OriginalFrom))
                {
                    throw new Exception("OriginalFrom must be a valid email address if specified : " + rule.RuleName);
                }

                // A null Files means no file condition. An empty list passes and is stored as an
                // empty list.
                if(rule.Files != null)
                {
                    // A rule may have at most 2 file conditions and 4 header conditions. Each one
                    // needs both a name and content to match.
                    if(rule.Files.Count > 2) 
                    {
                        throw new Exception("Max 2 files are supported: rule=" + rule.RuleName);
                    }
                    foreach(var file in rule.Files)
                    {
                        // Only the name and content strings are required. The exception fields and
                        // regex flags are not checked.
                        if(string.IsNullOrWhiteSpace(file.FileName) || string.IsNullOrWhiteSpace(file.FileContent))
                        {
                            throw new Exception("For a file rule both FileName and FileContent string to match must be specified: rule=" + rule.RuleName + ", fileName:" + file.FileName);
                        }
                    }
                }
                // Headers follow the same pattern as Files: null skips, and an empty list passes.
                if(rule.Headers != null)
                {
                    if(rule.Headers.Count > 4) 
                    {
                        throw new Exception("Max 4 headers are supported: rule=" + rule.RuleName);
                    }
                    foreach(var header in rule.Headers)
                    {
                        // A header with a name but a blank value, or the reverse, is rejected. The
                        // message carries the header name to show which one failed.
                        if(string.IsNullOrWhiteSpace(header.HeaderName) || string.IsNullOrWhiteSpace(header.HeaderValueContent))
                        {
                            throw new Exception("For a header rule both HeaderName and HeaderValueContent string to match must be specified: rule=" + rule.RuleName + ", headerName:" + header.HeaderName);
                        }
                    }
                }
                // A Body object with blank BodyContent is rejected even if BodyContentException is
                // set, so a body condition always has content to match.
                if(rule.Body != null)
                {
                    if(string.IsNullOrWhiteSpace(rule.Body.BodyContent))
                    {
                        throw new Exception("For a body rule BodyContent string to match must be specified: rule=" + rule.RuleName);
                    }
                }
                // Subject is handled the same way as Body, through SubjectContent.
                if(rule.Subject != null)
                {
                    if(string.IsNullOrWhiteSpace(rule.Subject.SubjectContent))
                    {
                        throw new Exception("For a subject rule SubjectContent string to match must be specified: rule=" + rule.RuleName);
                    }
                }
            }
            // Names must be unique regardless of case, so "Rule" and "rule" clash.
            var duplicateName = ForwardRules.GroupBy(r => r.RuleName.ToLower()).Where(g => g.Count() > 1).FirstOrDefault()?.Key;
            // The reported key is the lowercased name, and only the first clashing group is named
            // even if there are several.
            if(!string.IsNullOrWhiteSpace(duplicateName))
            {
                throw new Exception("RuleName must be unique: " + duplicateName);
            }
            // Duplicate orders are rejected because the later renumbering sorts by RuleOrder. Ties
            // would have no defined order.
            var homnoNumber = ForwardRules.GroupBy(r => r.RuleOrder).Where(g => g.Count() > 1).FirstOrDefault()?.Key;
            // The ?. after FirstOrDefault makes the key nullable, so null means no duplicate order
            // was found. Order 0 is still a real value that gets reported.
            if(homnoNumber !=null)
            {
                throw new Exception("RuleOrder must be unique: " + homnoNumber);
            }
        }
    }
}
