/*
 * Reads a named child element, falling back to the default when it is missing or unreadable, and
 * writes and parses colours as '#' plus eight hex digits.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>Reading values back from the settings XML; a missing or unreadable value gives the default.</summary>
    internal static class XmlHelper
    {
        internal static string ReadString(XElement Parent, string Name, string Default)
        {
            return Parent.Element(Name)?.Value ?? Default;
        }

        internal static bool ReadBool(XElement Parent, string Name, bool Default)
        {
            return bool.TryParse(Parent.Element(Name)?.Value, out var v) ? v : Default;
        }

        internal static T ReadEnum<T>(XElement Parent, string Name, T Default) where T : struct
        {
            return ParseEnum(Parent.Element(Name)?.Value, Default);
        }

        internal static T ParseEnum<T>(string Text, T Default) where T : struct
        {
            // IsDefined turns away numeric text such as "99", which TryParse alone would accept.
            return Enum.TryParse<T>(Text, out var v) && Enum.IsDefined(typeof(T), v) ? v : Default;
        }

        internal static string ArgbToString(uint Argb)
        {
            // X8 pads to eight digits: 0xFF0000 gives "#00FF0000", which TryParseArgb reads back.
            return "#" + Argb.ToString("X8");
        }

        internal static bool TryParseArgb(string Text, out uint Argb)
        {
            Argb = 0;
            // Argb stays 0 on failure, for example when the '#' is missing or there are too many
            // digits for a uint.
            return Text != null && Text.StartsWith("#") && uint.TryParse(Text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Argb);
        }
    }
}
