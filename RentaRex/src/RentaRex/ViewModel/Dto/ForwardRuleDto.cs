/*
 * Holds one forward rule while the client edits it, built from a ForwardRule in the constructor
 * and turned back into one by ToForwardRule. Only RuleOrder, RuleName and RuleDescription raise
 * PropertyChanged when set. The other properties change silently, so a view bound to them is not
 * refreshed when code assigns them. IsValid checks a single rule and is meant to run before
 * ToForwardRule hands the rule on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RentaRex.Annotations;
using DorneNia;
using DorneNia.Types;
using DorneNia.Validation;

namespace RentaRex.ViewModel.Dto
{
    /// <summary>
    /// One forward rule as edited in the client. Carries every field of ForwardRule, so a rule
    /// read and saved again is unchanged.
    /// </summary>
    public class ForwardRuleDto : INotifyPropertyChanged
    {
        private int ruleOrder;
        private string ruleName;
        private string ruleDescription;

        public ForwardRuleDto()
        {
        }

        public ForwardRuleDto(ForwardRule rule)
        {
            // The backing fields are set directly, so building a DTO raises no PropertyChanged
            // events.
            ruleOrder = rule.RuleOrder;
            ruleName = rule.RuleName;
            ruleDescription = rule.RuleDescription;
            Disabled = rule.Disabled;
            Comment = rule.Comment;
            Mailaddresses = rule.Mailaddresses;
            From = rule.From;
            FromIsRegEx = rule.FromIsRegEx;
            OriginalFrom = rule.OriginalFrom;
            OriginalFromIsRegEx = rule.OriginalFromIsRegEx;
            Recipients = rule.Recipients;
            RecipientIsRegEx = rule.RecipientIsRegEx;
            Body = rule.Body;
            Subject = rule.Subject;
            // Files and Headers get new lists, so adding or removing entries on the DTO leaves the
            // rule's lists untouched. The entries themselves, like Body and Subject, stay shared
            // with the rule.
            Files = rule.Files?.ToList();
            Headers = rule.Headers?.ToList();
        }

        public int RuleOrder
        {
            get => ruleOrder;
            set
            {
                ruleOrder = value;
                OnPropertyChanged(Reflect.Path<ForwardRuleDto>(m => m.RuleOrder));
            }
        }

        public string RuleName
        {
            get => ruleName;
            set
            {
                ruleName = value;
                OnPropertyChanged(Reflect.Path<ForwardRuleDto>(m => m.RuleName));
            }
        }

        public string RuleDescription
        {
            get => ruleDescription;
            set
            {
                ruleDescription = value;
                OnPropertyChanged(Reflect.Path<ForwardRuleDto>(m => m.RuleDescription));
            }
        }

        public bool Disabled { get; set; }
        public string Comment { get; set; }
        public string Mailaddresses { get; set; }
        public string From { get; set; }
        public bool FromIsRegEx { get; set; }
        public string OriginalFrom { get; set; }
        public bool OriginalFromIsRegEx { get; set; }
        public string Recipients { get; set; }
        public bool RecipientIsRegEx { get; set; }
        public ForwardRuleBody Body { get; set; }
        public ForwardRuleSubject Subject { get; set; }
        public List<ForwardRuleFile> Files { get; set; }
        public List<ForwardRuleHeader> Headers { get; set; }

        /// <summary>
        /// The checks the server makes on each rule before saving (the list-wide ones, unique
        /// names and orders and the maximum number of rules, are left to the server).
        /// </summary>
        public bool IsValid()
        {
            // A rule needs a name and at least one target address, and whitespace-only values
            // count as missing.
            if (string.IsNullOrWhiteSpace(RuleName) || string.IsNullOrWhiteSpace(Mailaddresses))
                return false;
            if (Mailaddresses.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Any(add => !EmailValidation.IsValid(add)))
                return false;
            // Recipients is optional. When it is marked as a regular expression its text is not
            // checked at all; otherwise it is split and checked like Mailaddresses.
            if (!string.IsNullOrWhiteSpace(Recipients) && !RecipientIsRegEx &&
                Recipients.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Any(s => !EmailValidation.IsValid(s)))
                return false;
            // From and OriginalFrom are single addresses, checked only when present and not marked
            // as regular expressions.
            if (!FromIsRegEx && !string.IsNullOrWhiteSpace(From) && !EmailValidation.IsValid(From))
                return false;
            if (!OriginalFromIsRegEx && !string.IsNullOrWhiteSpace(OriginalFrom) && !EmailValidation.IsValid(OriginalFrom))
                return false;
            // At most two files and four headers are allowed, and each needs both a name and
            // content. A null list passes, and so does an empty one.
            if (Files != null && (Files.Count > 2 || Files.Any(f => string.IsNullOrWhiteSpace(f.FileName) || string.IsNullOrWhiteSpace(f.FileContent))))
                return false;
            if (Headers != null && (Headers.Count > 4 || Headers.Any(h => string.IsNullOrWhiteSpace(h.HeaderName) || string.IsNullOrWhiteSpace(h.HeaderValueContent))))
                return false;
            // Body and Subject are optional, but when present they must carry content.
            if (Body != null && string.IsNullOrWhiteSpace(Body.BodyContent))
                return false;
            if (Subject != null && string.IsNullOrWhiteSpace(Subject.SubjectContent))
                return false;

            return true;
        }

        public ForwardRule ToForwardRule()
        {
            // Files and Headers are copied into new lists again, while the entries, Body and
            // Subject are passed by reference.
            return new ForwardRule
            {
                RuleOrder = RuleOrder,
                RuleName = RuleName,
                RuleDescription = RuleDescription,
                Disabled = Disabled,
                Comment = Comment,
                Mailaddresses = Mailaddresses,
                From = From,
                FromIsRegEx = FromIsRegEx,
                OriginalFrom = OriginalFrom,
                OriginalFromIsRegEx = OriginalFromIsRegEx,
                Recipients = Recipients,
                RecipientIsRegEx = RecipientIsRegEx,
                Body = Body,
                Subject = Subject,
                Files = Files?.ToList(),
                Headers = Headers?.ToList()
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
