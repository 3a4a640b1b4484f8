/*
 * Rule contract: AcceptRequest tests a request, and Process returns a ResourceRuleResult for it.
 */
namespace IxneVia.Client.Core.Web.CEF.GlobalResourceRules
{
    public interface IGlobalResourceRule
    {
        bool AcceptRequest(RequestInfo info);

        ResourceRuleResult Process(RequestInfo info);
    }
}
