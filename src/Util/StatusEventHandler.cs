using System;

namespace VppMigrationTool.Util
{
    /// <summary>Delegate which is used when a status message is sent.</summary>
    [Serializable]
    public delegate void StatusEventHandler(StatusEventArgs e);
}
