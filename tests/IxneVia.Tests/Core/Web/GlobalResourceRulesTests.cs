using System.Collections.Generic;
using IxneVia.Client.Core.Web.CEF.GlobalResourceRules;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    [Collection("CefRuntime")]
    public class GlobalResourceRulesTests
    {
        private sealed class Rule : IGlobalResourceRule
        {
            private readonly string _uid;
            private readonly ResourceRuleResult _result;
            private readonly List<string> _seen;

            public Rule(string uid, ResourceRuleResult result, List<string> seen)
            {
                _uid = uid;
                _result = result;
                _seen = seen;
            }

            public bool AcceptRequest(RequestInfo info) => _uid == null || info.UID == _uid;

            public ResourceRuleResult Process(RequestInfo info)
            {
                _seen.Add(_uid + ":" + _result);
                return _result;
            }
        }

        [Fact]
        public void FirstAcceptingRuleThatDecides_EndsTheChain()
        {
            var seen = new List<string>();
            var service = new GlobalResourceRuleService()
                .AddRule(new Rule("other-app", ResourceRuleResult.Cancal, seen))
                .AddRule(new Rule("app", ResourceRuleResult.MoveNext, seen))
                .AddRule(new Rule("app", ResourceRuleResult.Continue, seen))
                .AddRule(new Rule(null, ResourceRuleResult.Cancal, seen));

            var result = service.OnBeforeResourceLoad(new RequestInfo { UID = "app" });

            Assert.Equal(ResourceRuleResult.Continue, result);
            Assert.Equal(new[] { "app:MoveNext", "app:Continue" }, seen);
        }

        [Fact]
        public void NoRuleDecides_RequestMovesOn()
        {
            var seen = new List<string>();
            var service = new GlobalResourceRuleService().AddRule(new Rule("other-app", ResourceRuleResult.Cancal, seen));

            Assert.Equal(ResourceRuleResult.MoveNext, service.OnBeforeResourceLoad(new RequestInfo { UID = "app" }));
            Assert.Empty(seen);
        }
    }
}
