using System.Collections.Generic;

namespace IxneVia.Client.Core.Web.CEF.GlobalResourceRules
{
    /// <summary>
    /// Runs the rules in the order they were added: the first rule that accepts a request and
    /// answers other than MoveNext decides it.
    /// </summary>
    public class GlobalResourceRuleService : IGlobalResourceRuleService
    {
        private readonly List<IGlobalResourceRule> _rules = new List<IGlobalResourceRule>();

        public IGlobalResourceRuleService AddRule(IGlobalResourceRule rule)
        {
            lock (_rules)
            {
                _rules.Add(rule);
            }
            return this;
        }

        public ResourceRuleResult OnBeforeResourceLoad(RequestInfo info)
        {
            IGlobalResourceRule[] rules;
            lock (_rules)
            {
                rules = _rules.ToArray();
            }

            foreach (var rule in rules)
            {
                if (!rule.AcceptRequest(info))
                    continue;

                var result = rule.Process(info);
                if (result != ResourceRuleResult.MoveNext)
                    return result;
            }
            return ResourceRuleResult.MoveNext;
        }
    }

    /// <summary>
    /// Holds the one rule service that the browsers' request handlers share.
    /// </summary>
    public sealed class GlobalResourceRuleServiceFactory
    {
        public static GlobalResourceRuleServiceFactory Instance { get; } = new GlobalResourceRuleServiceFactory();

        private GlobalResourceRuleServiceFactory()
        {
        }

        public IGlobalResourceRuleService Service { get; } = new GlobalResourceRuleService();
    }
}
