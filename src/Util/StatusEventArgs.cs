using System;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// A status message from the converter. Serializable because it is sent from the site's AppDomain
    /// to the StatusWriter in the tool's AppDomain.
    /// </summary>
    [Serializable]
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(State state, string message, ConvertedItemInfo convertedItemInfo)
        {
            State = state;
            Message = message;
            ConvertedItemInfo = convertedItemInfo;
        }

        public State State { get; private set; }

        public string Message { get; private set; }

        public ConvertedItemInfo ConvertedItemInfo { get; private set; }

        public string StackTrace { get; set; }

        /// <summary>Set on the last message of a conversion.</summary>
        public bool IsDone { get; set; }
    }
}
