/*
 * Declares the color-range configuration kinds and ten color-range types for matrix browser items,
 * plus a sheet contract that exposes only a read-only result ID.
 */
namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// Values are implicit and start at 0, so MeasByRef is 0 and Correlation is 16; reordering the
    /// members renumbers them.
    /// </summary>
    public enum eColorRangeConfigType
    {
        MeasByRef,
        MeasByMean,
        MeasByMedian,
        MeasByAnother,
        SD,
        zValue_MeanBase,
        zValue_MedianBase,
        MeasValue,
        Judgment,
        Judgment_Count_Abs,
        Judgment_Count_Per,
        Mean,
        Median,
        StDev,
        MAD,
        CoeffVar,
        Correlation,
    }

    public enum eColorRangeType
    {
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6,
        Type7,
        Type8,
        Type9,
        Type10,
    }

    public interface IMatrixSheet
    {
         uint ResultID { get; }    
    }
}
