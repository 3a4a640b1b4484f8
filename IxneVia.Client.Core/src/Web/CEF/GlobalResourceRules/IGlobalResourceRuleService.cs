/*
 * Collects rules and evaluates a request before the resource loads; AddRule returns the service,
 * so calls can be chained.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.Web.CEF.GlobalResourceRules
{
    public interface IGlobalResourceRuleService
    {
        IGlobalResourceRuleService AddRule(IGlobalResourceRule rule);

        ResourceRuleResult OnBeforeResourceLoad(RequestInfo info);
    }
}
