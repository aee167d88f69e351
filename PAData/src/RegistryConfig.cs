using Microsoft.Win32;
using PAData.Common;

namespace PAData
{
    /// <summary>
    /// Settings kept per user outside PA_App.conf, in the registry (HKCU\Software\ProcessAnalyzer).
    /// </summary>
    public static class RegistryConfig
    {
        const string KEY_PATH = @"Software\" + Library.APP_DIR_NAME;
        const string ALLOW_MULTIPLE_START = "AllowMultipleStart";

        /// <summary>Whether a second instance of the program may start.</summary>
        public static bool AllowMultipleStart
        {
            get => ReadFlag(ALLOW_MULTIPLE_START);
            set => WriteFlag(ALLOW_MULTIPLE_START, value);
        }

        static bool ReadFlag(string Name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KEY_PATH))
            {
                return key?.GetValue(Name) is int v && v != 0;
            }
        }

        static void WriteFlag(string Name, bool Value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KEY_PATH))
            {
                key.SetValue(Name, Value ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
