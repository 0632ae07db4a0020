namespace torneTo.BAL
{
    /// <summary>The admin panel's link comparison settings, by the names they are stored under.</summary>
    internal enum ConfigurableElements
    {
        ContextualToggleBtnVissiblity,
        GlobalLinkComparison
    }
}
