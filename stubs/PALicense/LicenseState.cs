// Stand-in for the licence state of the maker's licence library (PALicense), written from this code's calls; not the maker's code.
using System;

namespace PALicense
{
    /// <summary>
    /// The state of one licence. This stand-in grants no licence, so the only state it makes is
    /// "no licence": no tool checked it (NoCheck), Basic edition, no trial and no end date.
    /// </summary>
    public class LicenseState
    {
        internal LicenseState() { }

        public eLicenseTool LicenseTool { get; } = eLicenseTool.NoCheck;

        /// <summary>Perpetual: having no licence never runs out, so no expiry text is shown.</summary>
        public eLicenseType LicenseType { get; } = eLicenseType.Perpetual;

        public eEdition Edition { get; } = eEdition.Basic;

        public bool IsTrial { get; } = false;

        public DateTime ExpirationUtcTime { get; } = DateTime.MaxValue;

        public TimeSpan ExpirationRemainTime => ExpirationUtcTime - DateTime.UtcNow;

        public bool IsExpired => ExpirationRemainTime < TimeSpan.Zero;

        public string SerialNumger { get; } = "";
    }
}
