// Stand-in for the enums of the maker's licence library (PALicense), written from this code's calls; not the maker's code.
namespace PALicense
{
    public enum eLicenseTool { ActivationFile, DongleKey, NoCheck }

    public enum eLicenseType { LicenseKeyOff, Time, Perpetual }

    public enum eEdition { Basic, Pro }

    public enum eActivateLicenseResult { NotSuccess, Success, Valid, FileFormatError, MACAddressError, SignatureError }
}
