using global::PAData;
using global::PAUIModule.AppConfigEdit;
using Xunit;

namespace Tests.PAUIModule
{
    /// <summary>
    /// The password dialog always asks for Administrator; the level granted comes from the password, in the order
    /// of eSecurityLevel.
    /// </summary>
    public class AuthorityLevelTests
    {
        [Fact]
        public void PasswordGrantsItsLevel_UnknownPasswordCanOnlyLower()
        {
            var config = new AppConfig();
            var manager = new AuthorityLevelManager(config);
            Assert.False(manager.ChangeAuthorityLevel(eSecurityLevel.Administrator, "wrong"));
            Assert.Equal(eSecurityLevel.User, config.SecurityLevel);

            Assert.True(manager.ChangeAuthorityLevel(eSecurityLevel.Administrator, "<SE_LEVEL_PASSWORD>"));
            Assert.Equal(eSecurityLevel.SE, config.SecurityLevel);
            Assert.True(manager.ChangeAuthorityLevel(eSecurityLevel.Administrator, "<MAKER_LEVEL_PASSWORD>"));
            Assert.Equal(eSecurityLevel.BRILAVEL, config.SecurityLevel);
            Assert.True(manager.ChangeAuthorityLevel(eSecurityLevel.Administrator, "<DEBUG_LEVEL_PASSWORD>"));
            Assert.Equal(eSecurityLevel.Debug, config.SecurityLevel);

            // From a raised level an unknown password lowers to the level asked for.
            Assert.True(manager.ChangeAuthorityLevel(eSecurityLevel.Administrator, "wrong"));
            Assert.Equal(eSecurityLevel.Administrator, config.SecurityLevel);
        }
    }
}
