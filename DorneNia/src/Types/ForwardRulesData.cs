/*
 * Configuration for forward rules: a list of rules plus an execution time limit in milliseconds.
 * Each rule can match on headers, files, body, subject, sender, original sender and recipients,
 * and names the target Mailaddresses.
 */
namespace DorneNia.Types
{
    using System.Collections.Generic;

    public class ForwardRulesData
    {
        public int ForwardRuleMaxExecutionTimeInMilliSec { get; set; }
        public List<ForwardRule> ForwardRules { get; set; }
    }

    /// <summary>
    /// Sender, original sender and recipient criteria each pair a value with a flag that says
    /// whether it is a regular expression; RuleOrder and Disabled are plain data, and these classes
    /// do not apply them.
    /// </summary>
    public class ForwardRule
    {
        public bool Disabled { get; set; }
        public string Comment { get; set; }
        public string RuleName { get; set; }
        public int RuleOrder { get; set; }
        public List<ForwardRuleHeader> Headers { get; set; }
        public List<ForwardRuleFile> Files { get; set; }
        public ForwardRuleBody Body { get; set; }
        public ForwardRuleSubject Subject { get; set; }
        public string From { get; set; }
        public bool FromIsRegEx { get; set; }
        public string OriginalFrom { get; set; }
        public bool OriginalFromIsRegEx { get; set; }
        public string Recipients { get; set; }
        public bool RecipientIsRegEx { get; set; }
        public string Mailaddresses { get; set; }
        public string RuleDescription { get; set; }
    }

    /// <summary>
    /// Body, header and subject criteria each hold a content string, an exception string and a
    /// regex flag, and files carry two such sets, one for the name and one for the content.
    /// </summary>
    public class ForwardRuleBody
    {
        public string BodyContent { get; set; }
        public string BodyContentException { get; set; }
        public bool BodyContentIsRegex { get; set; }
    }

    public class ForwardRuleFile
    {
        public string FileName { get; set; }
        public string FileNameException { get; set; }
        public bool FileNameIsRegex { get; set; }
        public string FileContent { get; set; }
        public string FileContentException { get; set; }
        public bool FileContentIsRegex { get; set; }
    }

    public class ForwardRuleHeader
    {
        public string HeaderName { get; set; }
        public string HeaderValueContent { get; set; }
        public string HeaderValueContentException { get; set; }
        public bool HeaderValueIsRegex { get; set; }
    }

    public class ForwardRuleSubject
    {
        public string SubjectContent { get; set; }
        public string SubjectContentException { get; set; }
        public bool SubjectContentIsRegex { get; set; }
    }
}
