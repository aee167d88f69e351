namespace PAData
{
    // DataBrowser/Histogram.xaml.cs and DataBrowser/SingularityDegreeGrid.xaml.cs import these
    // classes with "using static" and use no member of them.

    public static class DispGraphConfig
    {
    }

    public static class Utility
    {
    }
}
