using System;
using Ixnevia.Extensions;
using Ixnevia.Extensions.Validation;
using IxneVia.Client.CommonUtils.Features;
using Xunit;

namespace IxneVia.Tests.Parts002to007
{
    public class ExtensionsTests
    {
        // J24: which apps get their content validated.
        [Fact]
        public void ValidationFollowsTheTypeTheFeaturesAndTheForcedList()
        {
            Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.BuiltIn));
            Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.WebApp));

            FeatureList.Instance.InitializeFromCommandLine("", "extension-validation");
            try
            {
                Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.WebApp));
                Assert.True(ValidationUtils.ValidateExtension("ppagiehdogdjlomggmoejfamedbjggdggnjbilhe", ExtensionType.WebApp));

                ValidationUtils.SetForcedValidateList(new[] { "app" });
                Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.Store));
                ValidationUtils.SetForcedValidateList(null);
                Assert.False(ValidationUtils.ValidateExtension("app", ExtensionType.Store));
                Assert.True(ValidationUtils.ValidateExtension("app", ExtensionType.Store, true, new System.Collections.Generic.HashSet<string> { "app" }));
            }
            finally
            {
                FeatureList.Instance.ClearOverrides(FeatureOverrideType.COMMAND_LINE);
            }
        }

        // J25: a URL protocol needs an app id and a scheme without spaces.
        [Fact]
        public void ProtocolRegistrationRefusesIncompleteInfo()
        {
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { Scheme = "myapp" }));
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { UID = "uid" }));
            Assert.Throws<ArgumentException>(() => URLProtocolRegistration.RegisterExtension(new URLProtocolRegistration.ProtocolInfo { UID = "uid", Scheme = "my app" }));
        }
    }
}
