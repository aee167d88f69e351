using System.Collections.Generic;
using PAData.Common;
using Xunit;

namespace Tests.PAData
{
    /// <summary>
    /// The text the Export to CSV pane writes (its rows are built in a WPF view model; the CSV is made here).
    /// </summary>
    public class CsvTests
    {
        [Fact]
        public void ConvertToCSV_QuotesCellsThatHoldCommasQuotesOrLineBreaks()
        {
            var rows = new List<List<string>>
            {
                new List<string> { "Test data", @"C:\data\board, rev2.xyf" },
                new List<string> { "1", "say \"hi\".csv", "a\nb" },
                new List<string> { "", "1.000e+002", null },
            };

            Assert.Equal("Test data,\"C:\\data\\board, rev2.xyf\"\r\n1,\"say \"\"hi\"\".csv\",\"a\nb\"\r\n,1.000e+002,", Library.ConvertToCSV(rows));
        }
    }
}
