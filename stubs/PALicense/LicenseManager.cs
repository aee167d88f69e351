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

        private LicenseState state = NoLicense;

        /// <summary>Raised only when the licence state really changes.</summary>
        public event EventHandler LicenseChanged;

        /// <summary>The licence text to keep in the settings; empty while no licence is held.</summary>
        public string LicenseText { get; private set; } = "";

        /// <summary>The states of the licences held; "no licence" when none is.</summary>
        public IEnumerable<LicenseState> States => new[] { state };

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

        /// <summary>Re-checks the held licence: an expired one falls back to "no licence".</summary>
        public void Check()
        {
            if (state.IsExpired) SetState(NoLicense, "");
        }

        public void ClearLicense()
        {
            SetState(NoLicense, "");
        }

        private void SetState(LicenseState newState, string newText)
        {
            if (newState == state && newText == LicenseText) return;
            state = newState;
            LicenseText = newText;
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
