using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PAData.Reader
{
    /// <summary>
    /// Reads test data of the test-result kind: one file per surface (the back one is a *.cop file), in the format
    /// of TestDataReaderXyFly. A piece is always the steps of one group, and blocks that don't agree with block 1
    /// make the file unreadable.
    /// </summary>
    public class TestDataReader_Cotr
    {
        internal bool Read(AllDataSet DataSet, DataConfig DataConfig, string Path, CancellationToken Token)
        {
            try
            {
                return TestDataText.Read(Path).Build(DataSet, DataConfig, e => e[2], null, Token);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the layout and result counts of both surfaces to the debug output.
        /// </summary>
        public static void Debug(MainData MainData)
        {
            foreach (var dataSet in new[] { MainData.DataSet_Front, MainData.DataSet_Back })
            {
                System.Diagnostics.Debug.WriteLine($"{dataSet.Surface}: {dataSet.AnalyzingConfig.TestDataPath} blocks={dataSet.MaxBlockNum} pieces={dataSet.MaxPieceNum} " +
                    $"classes={dataSet.MaxPieceClassNum} steps={dataSet.MaxStepNum_All} points={dataSet.GetPointDataAll().Count()} results={dataSet.GetResultIDAll_ContainHidden().Count()}");
            }
        }
    }
}
