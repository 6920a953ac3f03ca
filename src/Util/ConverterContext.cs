/*
 * Carries the migration settings from the form to the converter: the providers to convert, the
 * option flags, the record of converted items and the delegate that receives status events.
 */
using System;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// Marked Serializable so that instances can be serialized, as needed when the context is
    /// passed to code running in another AppDomain.
    /// </summary>
    [Serializable]
    public class ConverterContext
    {

        private string[] _providerNames;
        private bool _keepIdentity;
        private bool _keepSummary;
        private bool _continueOnError;
        private bool _runParallel;
        private bool _createRootFolderPerVpp;
        /// <summary>
        /// Starts with the selected provider names; a status for each provider is read from it
        /// after the conversion finishes.
        /// </summary>
        private ConvertedItemInfo _convertedItemInfo;
        /// <summary>
        /// Set by Converter.StartConverting to the status handler's method, which forwards events
        /// to the form's status writer.
        /// </summary>
        public StatusEventHandler StatusEventHandler;

        public string[] ProviderNames
        {
            get { return _providerNames; }
            set { _providerNames = value; }
        }

        public bool KeepIdentity
        {
            get { return _keepIdentity; }
            set { _keepIdentity = value; }
        }

        public bool KeepSummary
        {
            get { return _keepSummary; }
            set { _keepSummary = value; }
        }

        public bool ContinueOnError
        {
            get { return _continueOnError; }
            set { _continueOnError = value; }
        }

        public bool RunParallel
        {
            get { return _runParallel; }
            set { _runParallel = value; }
        }

        public bool CreateRootFolderPerVpp
        {
            get { return _createRootFolderPerVpp; }
            set { _createRootFolderPerVpp = value; }
        }

        public ConvertedItemInfo ConvertedItemInfo
        {
            get { return _convertedItemInfo; }
            set { _convertedItemInfo = value; }
        }
    }
}
