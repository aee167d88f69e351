using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PAData.VersionUp
{
    /// <summary>
    /// The version.json of the update server:
    /// { "LatestVersion": "2.3.0.0", "SetupList": [ { "Language": "JP", "SetupName": "ProcessAnalyzer_setup.exe" } ] }
    /// </summary>
    public class VersionFile
    {
        public class Setup
        {
            [JsonProperty]
            public eLang Language { get; private set; }
            [JsonProperty]
            public string SetupName { get; private set; }
        }

        [JsonProperty, JsonConverter(typeof(VersionConverter))]
        public Version LatestVersion { get; private set; }

        [JsonProperty]
        public IEnumerable<Setup> SetupList { get; private set; }

        /// <summary>The file of the JSON text; throws when the text is not JSON.</summary>
        public static VersionFile Deserialize(string Json)
        {
            return JsonConvert.DeserializeObject<VersionFile>(Json);
        }
    }
}
