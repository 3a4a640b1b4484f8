using System;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Actions;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    public class ActionsManagerTests
    {
        public class ActionOpenPage : ActionBase
        {
            public string Url { get; set; }
            public string RanFor { get; private set; }

            public override void Execute(string i_CallerName, Action<object> i_Callback = null)
            {
                RanFor = i_CallerName;
                i_Callback?.Invoke(Url);
            }
        }

        [Fact]
        public void ActionIsCreatedByTypeNameWithItsDataAndRuns()
        {
            LoginSession.Instance.Initialize();
            var manager = LoginSession.Instance.ActionsManager;
            manager.RegisterActionType(typeof(ActionOpenPage));

            object data = JsonConvert.DeserializeObject("{\"Url\":\"http://localhost/page\"}");
            var action = (ActionOpenPage)manager.CreateAction("ActionOpenPage", data);
            object result = null;
            action.Execute("marketplace", r => result = r);

            Assert.Equal("marketplace", action.RanFor);
            Assert.Equal("http://localhost/page", result);
            Assert.Null(manager.CreateAction("ActionUnknown", data));
            Assert.NotNull(manager.CreateAction("ActionOpenPage", null));
        }
    }
}
