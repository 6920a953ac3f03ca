// Stand-in for the CMS's start-up, configuration, service locator and blob store, written from the
// tool's calls. Not the CMS itself: it starts the site's providers and an in-memory content store from
// the site's web.config and App_Data/database.txt, and writes blobs as files under App_Data/blobs.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Configuration;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Hosting;

namespace EPiServer
{
    public static class SiteHost
    {
        public static string PhysicalPath { get; private set; }

        public static string VirtualPath { get; private set; }

        /// <summary>GUID and summary ("key=value") of each versioning file, by virtual path.</summary>
        internal static Dictionary<string, string[]> Files { get; private set; }

        /// <summary>Folder virtual path, role, access level: the folders that do not inherit their rights.</summary>
        internal static List<string[]> Acls { get; private set; }

        /// <summary>
        /// Starts the CMS of the site in this domain. App_Data/database.txt holds, one tab-separated
        /// record a line: "page id pageFolderId name", "file virtualPath guid key=value...",
        /// "acl virtualFolderPath role accessLevel", "softlink ownerId url", "store storeName fileGuid".
        /// </summary>
        public static void Initialize(string physicalPath, string virtualPath)
        {
            PhysicalPath = physicalPath;
            VirtualPath = virtualPath;
            var records = File.ReadAllLines(Path.Combine(physicalPath, "App_Data", "database.txt"))
                .Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t'))
                .ToLookup(r => r[0], r => r.Skip(1).ToArray());
            Files = records["file"].ToDictionary(r => r[0], r => r.Skip(1).ToArray());
            Acls = records["acl"].ToList();

            var contentRepository = new ContentRepository();
            var softLinkRepository = new ContentSoftLinkRepository();
            ServiceLocator.Current = new ServiceLocator();
            ServiceLocator.Current.Register<IContentRepository>(contentRepository);
            ServiceLocator.Current.Register<IContentTypeRepository>(new ContentTypeRepository());
            ServiceLocator.Current.Register(new ContentMediaResolver());
            ServiceLocator.Current.Register(new BlobFactory());
            ServiceLocator.Current.Register(new SiteDefinitionRepository());
            ServiceLocator.Current.Register<IContentSecurityRepository>(new ContentSecurityRepository());
            ServiceLocator.Current.Register<IDatabaseHandler>(new DatabaseHandler());
            ServiceLocator.Current.Register(softLinkRepository);

            var root = AddFolder(contentRepository, "Root", null);
            SiteDefinition.Current = new SiteDefinition
            {
                GlobalAssetsRoot = AddFolder(contentRepository, "Global Assets", root),
                SiteAssetsRoot = AddFolder(contentRepository, "Site Assets", root),
                ContentAssetsRoot = AddFolder(contentRepository, "Content Assets", root)
            };
            foreach (var record in records["page"])
            {
                contentRepository.Store(new PageData { ContentLink = new ContentReference(int.Parse(record[0])), PageFolderID = int.Parse(record[1]), Name = record[2], ParentLink = root });
            }
            softLinkRepository.SoftLinks.AddRange(records["softlink"].Select(r => new SoftLink { OwnerContentLink = new ContentReference(int.Parse(r[0])), Url = r[1] }));
            DynamicDataStoreFactory.Instance = new DynamicDataStoreFactory();
            foreach (var record in records["store"])
            {
                DynamicDataStore store;
                if (!DynamicDataStoreFactory.Instance.Stores.TryGetValue(record[0], out store))
                {
                    DynamicDataStoreFactory.Instance.Stores[record[0]] = store = new DynamicDataStore(record[0]);
                }
                store.Items.Add(new PropertyBag { { "FileIdentity", new Guid(record[1]) } });
            }

            var configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(physicalPath, "web.config") };
            var section = (EPiServerFrameworkSection)ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None).GetSection("episerver.framework");
            VirtualPathHandler.Instance = new VirtualPathHandler();
            VirtualPathHandler.PageFolderProvider = null;
            foreach (ProviderSettings settings in section.VirtualPathProviders)
            {
                // Every configured provider is cast to VirtualPathUnifiedProvider, so any other
                // provider type in web.config throws InvalidCastException in this stub, while the
                // CMS registers any VirtualPathProvider. A type name that cannot be loaded throws
                // TypeLoadException, because GetType is asked to throw.
                var provider = (VirtualPathUnifiedProvider)Activator.CreateInstance(Type.GetType(settings.Type, true), settings.Name, settings.Parameters);
                VirtualPathHandler.Instance.VirtualPathProviders.Add(provider, settings.Parameters);
                if (settings.Name == section.PageFolderProvider)
                {
                    VirtualPathHandler.PageFolderProvider = provider;
                }
            }
        }

        private static ContentReference AddFolder(ContentRepository contentRepository, string name, ContentReference parentLink)
        {
            var folder = new ContentFolder { Name = name, ParentLink = parentLink };
            contentRepository.Store(folder);
            return folder.ContentLink;
        }
    }
}

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static ServiceLocator Current { get; internal set; }

        public T GetInstance<T>()
        {
            // A type that was never registered makes the dictionary lookup throw
            // KeyNotFoundException in this stub, where the CMS's service locator throws
            // ActivationException.
            return (T)_instances[typeof(T)];
        }

        internal void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }
    }
}

namespace EPiServer.Framework.Configuration
{
    /// <summary>The episerver.framework section of web.config.</summary>
    public class EPiServerFrameworkSection : ConfigurationSection
    {
        [ConfigurationProperty("virtualPathProviders")]
        public ProviderSettingsCollection VirtualPathProviders
        {
            get { return (ProviderSettingsCollection)this["virtualPathProviders"]; }
        }

        /// <summary>Name of the provider that holds a folder for each page.</summary>
        [ConfigurationProperty("pageFolderProvider")]
        public string PageFolderProvider
        {
            get { return (string)this["pageFolderProvider"]; }
        }
    }
}

namespace EPiServer.Framework.Blobs
{
    public class BlobFactory
    {
        public Blob CreateBlob(Uri container, string extension)
        {
            return new Blob(new Uri(container, Guid.NewGuid().ToString("N") + extension));
        }
    }

    public class Blob
    {
        public Blob(Uri id)
        {
            ID = id;
        }

        public Uri ID { get; private set; }

        /// <summary>Writes App_Data/blobs/&lt;container&gt;/&lt;blob&gt; of the site.</summary>
        public Stream OpenWrite()
        {
            var path = Path.Combine(SiteHost.PhysicalPath, "App_Data", "blobs", ID.AbsolutePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}

namespace EPiServer.BaseLibrary.IO
{
    public static class StreamConsumer
    {
        public static void CopyToEnd(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }
    }
}
