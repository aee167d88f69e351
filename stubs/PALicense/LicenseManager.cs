// Stand-in for the licence manager of the maker's licence library (PALicense), written from this code's calls; not the maker's code.
// It is a licence server that always refuses: it holds no key, so no licence text, file or dongle is ever accepted.
using System;
using System.Collections.Generic;
using System.IO;

namespace PALicense
{
    public class LicenseManager
    {
        private static readonly LicenseState NoLicense = new LicenseState();

        /// <summary>Raised when the licence state changes; it never does, as no licence is ever held.</summary>
        public event EventHandler LicenseChanged { add { } remove { } }

        /// <summary>The licence text to keep in the settings; always empty, as no licence is ever held.</summary>
        public string LicenseText => "";

        /// <summary>The states of the licences held: only "no licence".</summary>
        public IEnumerable<LicenseState> States => new[] { NoLicense };

        /// <summary>
        /// Checks a stored licence text. Never Valid: without a key no signature can be verified.
        /// </summary>
        public eActivateLicenseResult VerifyLicenseText(string licenseText)
        {
            return string.IsNullOrWhiteSpace(licenseText) ? eActivateLicenseResult.FileFormatError : eActivateLicenseResult.SignatureError;
        }

        /// <summary>
        /// Reads a licence file and refuses it: FileFormatError when it can't be read as a licence
        /// text, else SignatureError. The state stays as it is.
        /// </summary>
        public eActivateLicenseResult ActivateLicense(string licenseFilePath)
        {
            string text;
            try
            {
                text = File.ReadAllText(licenseFilePath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return eActivateLicenseResult.FileFormatError;
            }
            return VerifyLicenseText(text);
        }

        /// <summary>Looks for a licence dongle. This stand-in has no dongle driver, so it finds none.</summary>
        public void ActivateHaspLicense()
        {
        }

        /// <summary>Re-checks the held licence for expiry; "no licence" never runs out, so nothing changes.</summary>
        public void Check()
        {
        }

        /// <summary>Drops the held licence; none is held, so the state stays "no licence".</summary>
        public void ClearLicense()
        {
        }
    }
}
