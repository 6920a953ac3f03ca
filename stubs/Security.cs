// Stand-in for the CMS's access rights, written from the tool's calls. Not the CMS itself; saved ACLs
// are recorded in the site's App_Data/database.log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Edit = 4,
        FullAccess = 63
    }

    public enum SecuritySaveType
    {
        Replace
    }

    public static class EveryoneRole
    {
        public const string RoleName = "Everyone";
    }

    public class AccessControlEntry
    {
        public AccessControlEntry(string name, AccessLevel access)
        {
            Name = name;
            Access = access;
        }

        public string Name { get; private set; }
        public AccessLevel Access { get; private set; }
    }

    public interface IEditableSecurityDescriptor
    {
        bool IsInherited { get; set; }
        void Clear();
        void AddEntry(AccessControlEntry entry);
    }

    /// <summary>Entries by role or user name.</summary>
    public class AccessControlList : IEditableSecurityDescriptor, IEnumerable<KeyValuePair<string, AccessControlEntry>>
    {
        private readonly Dictionary<string, AccessControlEntry> _entries = new Dictionary<string, AccessControlEntry>();

        public bool IsInherited { get; set; }

        public IEnumerable<AccessControlEntry> Entries
        {
            get { return _entries.Values; }
        }

        /// <summary>Drops the entries and the inheritance: the list holds what is added next.</summary>
        public void Clear()
        {
            IsInherited = false;
            _entries.Clear();
        }

        public void AddEntry(AccessControlEntry entry)
        {
            _entries[entry.Name] = entry;
        }

        public AccessControlList CreateWritableClone()
        {
            var clone = new AccessControlList { IsInherited = IsInherited };
            foreach (var entry in Entries)
            {
                clone.AddEntry(entry);
            }
            return clone;
        }

        public IEnumerator<KeyValuePair<string, AccessControlEntry>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "IsInherited=" + IsInherited + " " + string.Join(",", Entries.Select(e => e.Name + ":" + e.Access));
        }
    }

    public interface IContentSecurityRepository
    {
        void Save(ContentReference contentLink, AccessControlList descriptor, SecuritySaveType saveType);
    }

    public class ContentSecurityRepository : IContentSecurityRepository
    {
        public void Save(ContentReference contentLink, AccessControlList descriptor, SecuritySaveType saveType)
        {
            // This stub only writes a line to the database log, and the access rights of the
            // content do not change. The CMS's repository stores the list with the content.
            DatabaseLog.Write("acl saved: {0} {1} {2}", contentLink, saveType, descriptor);
        }
    }
}
