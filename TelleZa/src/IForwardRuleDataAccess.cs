/*
 * Declares loading all forward rules and saving a whole list of rules back.
 */
using System.Collections.Generic;
using DorneNia.Types;

namespace TelleZa
{
    public interface IForwardRuleDataAccess
    {
        ForwardRulesData GetAllForwardRules();
        void SaveAllForwardRules(List<ForwardRule> rules);
    }
}
