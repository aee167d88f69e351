using System;
using System.Linq;
using PAData.VersionUp;
using Xunit;

namespace Tests.PAData
{
    /// <summary>
    /// The update check (Help > About, and at start) fetches version.json from the configured server and reads it
    /// (the checker itself is WPF-bound).
    /// </summary>
    public class VersionUpTests
    {
        [Fact]
        public void VersionJson_OfTheConfiguredServer_GivesLatestVersionAndSetup()
        {
            // With no VersionUpServerURL setting the server is this machine.
            Assert.Equal("http://localhost/ProcessAnalyzer/github", VersionUpDefine.GetServerURL_Cloud(eVersionUpServer.github));

            var file = VersionFile.Deserialize("{ \"LatestVersion\": \"2.3.0.0\", \"SetupList\": [ { \"Language\": \"JP\", \"SetupName\": \"setup.exe\" } ] }");
            Assert.Equal(new Version(2, 3, 0, 0), file.LatestVersion);
            Assert.Equal((eLang.JP, "setup.exe"), (file.SetupList.Single().Language, file.SetupList.Single().SetupName));
        }
    }
}
