namespace PAData.VersionUp
{
    /// <summary>Where the update files are served from (the base URL comes from the settings).</summary>
    public enum eVersionUpServer
    {
        GoogleDrive = 0,
        github,
    }

    /// <summary>Language of a setup or a manual.</summary>
    public enum eLang
    {
        EN = 0,
        JP,
    }
}
