/*
 * Checks Library's date-format builders, significant-digit rounding and the value strings with
 * unit prefixes and percent limits. Tests that change process-wide state, the UI date format or
 * the current culture, put it back in finally so later tests start from defaults.
 */
using System;
using System.Globalization;
using PAData;
using PAData.Common;
using Xunit;

namespace Tests.PAData
{
    public class LibraryTests
    {
        static readonly DateTime Sample = new DateTime(2018, 12, 31, 13, 4, 5, 678);

        /// <summary>
        /// Each row checks that the chosen order and delimiter alone decide the date pattern.
        /// </summary>
        [Theory]
        [InlineData(eDateOrder.YMD, eDateDelimiter.Slash, "2018/12/31")]
        [InlineData(eDateOrder.MDY, eDateDelimiter.Hyphen, "12-31-2018")]
        [InlineData(eDateOrder.DMY, eDateDelimiter.Dot, "31.12.2018")]
        public void DateFormatFollowsOrderAndDelimiter(eDateOrder Order, eDateDelimiter Delimiter, string Expected)
        {
            // de-DE's own date separator is "." and fr-CA's "-": the delimiter must not depend on it.
            var culture = CultureInfo.GetCultureInfo("de-DE");

            var format = Library.GetDateFormat_UI_Detail(Library.eDateFormatType.Date, Order, Delimiter);

            // In a .NET custom format a bare "/" becomes the culture's date separator. Getting
            // "2018/12/31" under de-DE shows that the delimiter is written as a literal.
            Assert.Equal(Expected, Sample.ToString(format, culture));
        }

        [Fact]
        public void DateFormatTypesAndSettings()
        {
            var inv = CultureInfo.InvariantCulture;
            // WithMS appends the time down to milliseconds.
            Assert.Equal("2018-12-31 13:04:05.678", Sample.ToString(Library.GetDateFormat_UI_Detail(Library.eDateFormatType.WithMS, eDateOrder.YMD, eDateDelimiter.Hyphen), inv));
            // The YMD type with an empty year part gives month and day only; the DMY order does
            // not reorder them.
            Assert.Equal("12/31", Sample.ToString(Library.GetDateFormat_UI_Detail(Library.eDateFormatType.YMD, eDateOrder.DMY, eDateDelimiter.Slash, "", "M", "d"), inv));

            var config = new AppConfig { DateOrder = eDateOrder.DMY, DateDelimiter = eDateDelimiter.Slash };
            // UpdateDateTimeFormat sets the static DateFormat_UI, so the finally block resets it
            // with a default config.
            Library.UpdateDateTimeFormat(config);
            try
            {
                Assert.Equal("31/12/2018", Sample.ToString(Library.DateFormat_UI, inv));
                Assert.Equal("31/12/2018", Sample.ToString(Library.GetDateFormat_UI(Library.eDateFormatType.Default, "yyyy", "MM", "dd"), inv));
            }
            finally
            {
                Library.UpdateDateTimeFormat(new AppConfig());
            }
        }

        [Fact]
        public void RoundSigRoundsToSignificantDigits()
        {
            // 123456 to 3 digits gives 123000, and 0.0012345 to 2 gives 0.0012.
            Assert.Equal(123000.0, Library.RoundSig(123456.0, 3));
            Assert.Equal(0.0012, Library.RoundSig(0.0012345, 2));
            // The midpoint -2.5 to one digit gives -3, away from zero. Zero and NaN pass through
            // unchanged.
            Assert.Equal(-3.0, Library.RoundSig(-2.5, 1));
            Assert.Equal(0.0, Library.RoundSig(0.0, 4));
            Assert.True(double.IsNaN(Library.RoundSig(double.NaN, 4)));
        }

        [Fact]
        public void GetValueStringUsesPrefixAndSignificantDigits()
        {
            var saved = CultureInfo.CurrentCulture;
            // The invariant culture makes the decimal point "." whatever the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 0.0042 gives 4.200 with the milli prefix, keeping 4 significant digits.
                Assert.Equal("4.200mΩ", Library.GetValueString(0.0042f, 4, eUnit.Ohm));
                Assert.Equal("-12.35kV", Library.GetValueString(-12345.6f, 4, eUnit.V));
                // 999.96 rounds to 1000 at 4 digits before the prefix is chosen, giving "1.000k".
                Assert.Equal("1.000k", Library.GetValueString(999.96f, 4));
                Assert.Equal("0.000", Library.GetValueString(0f, 4));
                Assert.Equal("NaN", Library.GetValueString(float.NaN, 4, eUnit.Ohm));

                // The value is shown times 100. The limits -10 and 100 also scale by 100, so 150
                // (15000%) shows as ">10000.0%" and -20 (-2000%) as "<-1000.0%".
                Assert.Equal("102.0%", Library.GetValuePercentString(1.02f, 1, -10, 100));
                Assert.Equal(">10000.0%", Library.GetValuePercentString(150f, 1, -10, 100));
                Assert.Equal("<-1000.0%", Library.GetValuePercentString(-20f, 1, -10, 100));
                Assert.Equal("NaN", Library.GetValuePercentString(float.NaN));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
