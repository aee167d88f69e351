using System.Configuration;

namespace PAData.VersionUp
{
    /// <summary>
    /// Where the update files are. The base URL is the application setting "VersionUpServerURL"
    /// (this machine, http://localhost/ProcessAnalyzer, when it is missing); each server is a
    /// folder below it, its manuals in "manual" below that.
    /// </summary>
    public static class VersionUpDefine
    {
        const string DEFAULT_BASE_URL = "http://localhost/ProcessAnalyzer";

        static string BaseURL
        {
            get
            {
                string url = null;
                try
                {
                    url = ConfigurationManager.AppSettings["VersionUpServerURL"];
                }
                catch (ConfigurationErrorsException)
                {
                }
                return string.IsNullOrWhiteSpace(url) ? DEFAULT_BASE_URL : url.TrimEnd('/');
            }
        }

        /// <summary>The folder of version.json and the setups.</summary>
        public static string GetServerURL_Cloud(eVersionUpServer Server) => BaseURL + "/" + Server;

        /// <summary>The folder of the manuals.</summary>
        public static string GetServerPdfURL_Cloud(eVersionUpServer Server) => GetServerURL_Cloud(Server) + "/manual";

        public static string GetPAManualFileName(eLang Lang) => "ProcessAnalyzer_Manual_" + Lang + ".pdf";
    }
}
