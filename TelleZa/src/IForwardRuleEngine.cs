/*
 * Declares matching an email against a customer's forward rules, returning one rule.
 */
using Chilkat;
using DorneNia.Types;
using BraraTor;

namespace TelleZa
{
    public interface IForwardRuleEngine
    {
        ForwardRule MatchRules(Email mail, PerformanceLogType logtype, string customerAlias);
    }
}
