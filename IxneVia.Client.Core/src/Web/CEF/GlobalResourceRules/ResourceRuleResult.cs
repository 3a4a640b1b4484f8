/*
 * Three outcomes for a rule; MoveNext is the zero default.
 */
namespace IxneVia.Client.Core.Web.CEF.GlobalResourceRules
{
    public enum ResourceRuleResult
    {
        MoveNext,
        Cancal,
        Continue,
    }
}
