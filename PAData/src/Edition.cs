using System;
using System.Configuration;
using System.Windows;

namespace PAData
{
    /// <summary>
    /// The edition of this installation, from the program's application setting "Edition"
    /// (Standard when missing): "Sample" is the sample edition (only the shipped sample analyses,
    /// no new, open, save or history), "Portable" keeps its settings beside the program. Neither
    /// grants anything: the licence is checked the same way in every edition.
    /// </summary>
    public static class Edition
    {
        enum eEditionKind
        {
            Standard,
            Sample,
            Portable,
        }

        static readonly eEditionKind Kind = ReadKind();

        static eEditionKind ReadKind()
        {
            string setting;
            try
            {
                setting = ConfigurationManager.AppSettings["Edition"];
            }
            catch (ConfigurationErrorsException)
            {
                setting = null;
            }
            // Anything but a known edition name runs as the standard edition.
            return Enum.TryParse<eEditionKind>(setting, true, out var kind) && Enum.IsDefined(typeof(eEditionKind), kind) ? kind : eEditionKind.Standard;
        }

        public static bool IsSample => Kind == eEditionKind.Sample;

        public static bool IsPortable => Kind == eEditionKind.Portable;

        /// <summary>
        /// The edition is read once, from the program's settings; nothing is left to settle at
        /// start-up. The licence itself is checked later by the licence manager; nothing here lets
        /// it pass.
        /// </summary>
        public static void CheckEdition(Application App)
        {
        }
    }
}
