using System;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// Serialized into the site's AppDomain with the converter context. Its StatusWriter is a
    /// MarshalByRefObject, so each status message is handed back to the writer in the tool's AppDomain.
    /// </summary>
    [Serializable]
    public class StatusHandler
    {
        public StatusWriter StatusWriter { get; set; }

        public void SiteProxyInstance_StatusEventHandler(StatusEventArgs e)
        {
            StatusWriter.Write(e);
        }
    }
}
