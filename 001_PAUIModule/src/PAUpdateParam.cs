/*
 * Carries one flag for each kind of update (app config, data config, test data, result data,
 * judgement ID, license and page change), so a receiver can tell which of them changed.
 */
namespace PAUIModule
{
    public struct PAUpdateParam
    {
        /// <summary>
        /// App.config更新
        /// </summary>
        public bool IsAppConfigUpdated { get; set; }

        /// <summary>
        /// AppData.config更新
        /// </summary>
        public bool IsDataConfigUpdated { get; set; }

        /// <summary>
        /// TestData更新
        /// </summary>
        public bool IsTestDataUpdated { get; set; }

        /// <summary>
        /// ResultData更新
        /// </summary>
        public bool IsResultDataUpdated { get; set; }

        /// <summary>
        /// OJudgementID更新
        /// </summary>
        public bool IsOJudgementIDUpdated { get; set; }

        /// <summary>
        /// LicenseCode更新
        /// </summary>
        public bool IsLicenseUpdated { get; set; }

        /// <summary>
        /// ページ遷移発生
        /// </summary>
        public bool IsPageChanged { get; set; }

        /// <summary>
        /// Sets all seven flags to the same value; PAUpdateParam(true) marks everything as changed.
        /// </summary>
        public PAUpdateParam(bool Default = false)
        {
            IsAppConfigUpdated = Default;
            IsDataConfigUpdated = Default;
            IsTestDataUpdated = Default;
            IsResultDataUpdated = Default;
            IsOJudgementIDUpdated = Default;
            IsLicenseUpdated = Default;
            IsPageChanged = Default;
        }
    }
}
