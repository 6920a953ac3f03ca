// Stand-in for the CMS's content types, soft links, database and dynamic data store, written from the
// tool's calls. Not the CMS itself: SQL Server does not run here, so each command is recorded with its
// parameter values in the site's App_Data/database.log, not executed; so is every other write.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EPiServer.Core;

namespace EPiServer.DataAccess
{
    [Flags]
    public enum SaveAction
    {
        Publish = 4,
        ForceCurrentVersion = 256,
        SkipValidation = 512
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public Type ModelType { get; internal set; }
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
        ContentType Load(int id);
        IEnumerable<ContentType> List();
    }

    /// <summary>One content type for each concrete content class of the site.</summary>
    public class ContentTypeRepository : IContentTypeRepository
    {
        private readonly List<ContentType> _contentTypes = typeof(ContentData).Assembly.GetTypes()
            .Where(t => typeof(ContentData).IsAssignableFrom(t) && !t.IsAbstract)
            .Select((t, i) => new ContentType { ID = i + 1, Name = t.Name, ModelType = t }).ToList();

        public ContentType Load(Type modelType)
        {
            return _contentTypes.Single(t => t.ModelType == modelType);
        }

        public ContentType Load(int id)
        {
            return _contentTypes.Single(t => t.ID == id);
        }

        public IEnumerable<ContentType> List()
        {
            return _contentTypes;
        }
    }

    /// <summary>A link that content holds, by its URL and, once known, the content it points at.</summary>
    public class SoftLink
    {
        public ContentReference OwnerContentLink { get; set; }
        public string Url { get; set; }
        public ContentReference ReferencedContentLink { get; set; }

        public override string ToString()
        {
            return string.Format("owner={0} url={1} referenced={2}", OwnerContentLink, Url, ReferencedContentLink);
        }
    }

    public class ContentSoftLinkRepository
    {
        internal List<SoftLink> SoftLinks { get; } = new List<SoftLink>();

        public IEnumerable<SoftLink> List()
        {
            return SoftLinks.ToList();
        }

        public void Save(SoftLink softLink)
        {
            DatabaseLog.Write("soft link saved: {0}", softLink);
        }
    }
}

namespace EPiServer.Data
{
    public interface IDatabaseHandler
    {
        void Execute(Action action);
        DatabaseCommand CreateCommand(string commandText, CommandType commandType, params object[] parameters);
    }

    public class DatabaseHandler : IDatabaseHandler
    {
        public void Execute(Action action)
        {
            action();
        }

        public DatabaseCommand CreateCommand(string commandText, CommandType commandType, params object[] parameters)
        {
            return new DatabaseCommand(commandText, parameters);
        }
    }

    /// <summary>A command whose parameters are named @p0, @p1, ... in the order given.</summary>
    public class DatabaseCommand : IDisposable
    {
        private readonly string _commandText;
        private readonly object[] _parameters;

        internal DatabaseCommand(string commandText, object[] parameters)
        {
            _commandText = commandText;
            _parameters = parameters;
        }

        public int ExecuteNonQuery()
        {
            DatabaseLog.Write("sql: {0} {1}", string.Join(" ", _commandText.Split(new[] { '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)),
                string.Join(" ", _parameters.Select((p, i) => "@p" + i + "=" + p)));
            return 1;
        }

        public void Dispose()
        {
        }
    }
}

namespace EPiServer.Data.Dynamic
{
    public class PropertyBag : Dictionary<string, object>
    {
        public override string ToString()
        {
            return string.Join(" ", this.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class DynamicDataStoreFactory
    {
        public static DynamicDataStoreFactory Instance { get; internal set; }

        internal Dictionary<string, DynamicDataStore> Stores { get; } = new Dictionary<string, DynamicDataStore>();

        /// <summary>The store of that name, or null when the site has none.</summary>
        public DynamicDataStore GetStore(string storeName)
        {
            DynamicDataStore store;
            Stores.TryGetValue(storeName, out store);
            return store;
        }
    }

    public class DynamicDataStore
    {
        public DynamicDataStore(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal List<PropertyBag> Items { get; } = new List<PropertyBag>();

        public IEnumerable<PropertyBag> ItemsAsPropertyBag()
        {
            return Items.ToList();
        }

        public void Save(PropertyBag item)
        {
            DatabaseLog.Write("store item saved: {0} {1}", Name, item);
        }
    }
}

namespace EPiServer
{
    /// <summary>App_Data/database.log of the site: one line for each write the stand-in takes.</summary>
    internal static class DatabaseLog
    {
        private static readonly object _syncObject = new object();

        public static void Write(string format, params object[] args)
        {
            lock (_syncObject)
            {
                File.AppendAllText(Path.Combine(SiteHost.PhysicalPath, "App_Data", "database.log"), string.Format(format, args) + Environment.NewLine);
            }
        }
    }
}
