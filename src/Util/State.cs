namespace VppMigrationTool.Util
{
    /// <summary>Indicates the type of status message</summary>
    public enum State
    {
        /// <summary>Message about the progress</summary>
        Info,
        /// <summary>Warning messages</summary>
        Warn,
        /// <summary>Error message</summary>
        Error,
        /// <summary>Message about a provider that was converted and removed from the site config</summary>
        Success
    }
}
