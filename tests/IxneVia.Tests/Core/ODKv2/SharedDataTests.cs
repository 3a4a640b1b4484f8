using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2.Extensions;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    // One app shares data with another; the other reads it by its own id, keyed by the sharer.
    public class SharedDataTests
    {
        [Fact]
        public void DataSharedWithAnAppIsReadByIt_KeyedByTheSharer_UntilRemoved()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var shared = new ExtensionSharedDataController();
            // App ids are lowercase letters.
            string origin = "origin" + string.Concat(Guid.NewGuid().ToString("N").Select(c => (char)('a' + Convert.ToInt32(c.ToString(), 16))));
            string target = "target" + Guid.NewGuid().ToString("N");
            var changed = new List<string>();
            shared.OnChanged += (s, e) => changed.Add(e.Origin + ">" + e.Target);

            Assert.True(shared.SetData(origin, target, new { level = 3 }));
            Assert.Equal(new[] { origin + ">" + target }, changed);

            Assert.True(shared.GetData(target, ExtensionSharedDataController.kAll, target, out Dictionary<string, string> byTarget));
            Assert.Equal("{\"level\":3}", byTarget[origin]);
            Assert.True(shared.GetData(target, origin, target, out Dictionary<string, string> exact));
            Assert.True(exact.ContainsKey(origin));

            Assert.Throws<ArgumentException>(() => shared.GetData(target, ExtensionSharedDataController.kAll, ExtensionSharedDataController.kAll, out _));
            Assert.True(shared.RemoveData(origin, target));
            Assert.True(shared.GetData(target, origin, target, out Dictionary<string, string> gone));
            Assert.Empty(gone);
        }

        [Fact]
        public void DataSharedWithAnAppWhoseIdExtendsThisOne_IsNotReadByThisOne()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var shared = new ExtensionSharedDataController();
            string origin = "origin" + string.Concat(Guid.NewGuid().ToString("N").Select(c => (char)('a' + Convert.ToInt32(c.ToString(), 16))));
            string target = "target" + Guid.NewGuid().ToString("N");

            Assert.True(shared.SetData(origin, target + "b", new { level = 3 }));

            Assert.True(shared.GetData(target, ExtensionSharedDataController.kAll, target, out Dictionary<string, string> byTarget));
            Assert.Empty(byTarget);
            Assert.True(shared.RemoveData(origin, target + "b"));
        }
    }
}
