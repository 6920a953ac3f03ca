using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VppMigrationTool.Util
{
    [Serializable]
    public class ConvertedItemInfo
    {
        ///<summary> Creates a new instance of ConvertedItemInfo</summary>
        public ConvertedItemInfo() : this(Enumerable.Empty<string>())
        {
        }

        /// <summary> Creates a new instance of ConvertedItemInfo </summary>
        /// <param name="providerNames"> A list of provider names </param>
        public ConvertedItemInfo(IEnumerable<string> providerNames)
        {
            // A name repeated in the list is added once and reset to null, so each provider starts
            // with an unknown status.
            foreach (string name in providerNames)
            {
                // null = unknown
                ProviderStatus.AddOrUpdate(name, (bool?)null, (s,b) => null);
            }
        }

        /// <summary>
        /// Counters and provider statuses are copied into a new dictionary, so later changes to
        /// this instance do not show in the copy, nor the reverse.
        /// </summary>
        public ConvertedItemInfo Copy()
        {
            return new ConvertedItemInfo()
            {
                NumberOfBlobContainer = this.NumberOfBlobContainer,
                NumberOfContentFolder = this.NumberOfContentFolder,
                NumberOfDirectory = this.NumberOfDirectory,
                NumberOfFile = this.NumberOfFile,
                NumberOfFileData = this.NumberOfFileData,
                ProviderStatus = new ConcurrentDictionary<string, bool?>(this.ProviderStatus)
            };
        }

        /// <summary>
        /// Public fields rather than properties, so callers can pass them by ref, for example to
        /// Interlocked.Increment, while migrating in parallel.
        /// </summary>
        public int NumberOfFile;
        public int NumberOfDirectory;
        public int NumberOfContentFolder;
        public int NumberOfFileData;
        public int NumberOfBlobContainer;
        ///<summary>Holds information about what Vpp provider names that each file belongs to</summary>
        internal ConcurrentDictionary<string, bool?> ProviderStatus = new ConcurrentDictionary<string, bool?>();

        /// <summary>Gets a status message for the number of files etc that have been migrated</summary>
        /// <returns> A string that describes information about how many files and more that have been migrated.</returns> 
        public override string ToString()
        {
            // Each count goes on its own line with a Windows line break, listed in a different
            // order from the field declarations.
            return string.Format("Directories: {0}\r\nFiles: {1}\r\nContentFolders: {2}\r\nFileContent: {3}\r\nBlobs: {4}", NumberOfDirectory, NumberOfFile, NumberOfContentFolder, NumberOfFileData, NumberOfBlobContainer);
        }
    }
}
