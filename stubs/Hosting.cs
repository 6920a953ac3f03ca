// Stand-in for the CMS's file providers and web helpers, written from the tool's calls: providers read
// real folders under the site. Not the CMS itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.ServiceLocation;

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; }

        public ContentReference GlobalAssetsRoot { get; set; }
        public ContentReference SiteAssetsRoot { get; set; }
        public ContentReference ContentAssetsRoot { get; set; }
    }

    public class SiteDefinitionRepository
    {
        public IEnumerable<SiteDefinition> List()
        {
            // This stub lists only the current site definition, whereas the CMS's repository
            // returns every site defined for the installation.
            return new[] { SiteDefinition.Current };
        }
    }

    public static class UrlSegment
    {
        public static string GetUrlFriendlySegment(string name)
        {
            return Regex.Replace(name.Trim().ToLowerInvariant(), "[^a-z0-9._-]+", "-");
        }
    }

    /// <summary>Maps a file extension to the first media type that lists it, "*" to the catch-all.</summary>
    public class ContentMediaResolver
    {
        public Type GetFirstMatching(string extension)
        {
            var wanted = extension.TrimStart('.').ToLowerInvariant();
            return ServiceLocator.Current.GetInstance<IContentTypeRepository>().List().Select(c => c.ModelType)
                .Where(t => typeof(MediaData).IsAssignableFrom(t))
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(MediaExtensionsAttribute), false)
                    .Cast<MediaExtensionsAttribute>().Any(a => a.Extensions.Contains(wanted)));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MediaExtensionsAttribute : Attribute
    {
        public MediaExtensionsAttribute(params string[] extensions)
        {
            Extensions = extensions;
        }

        public string[] Extensions { get; private set; }
    }

    public class PermanentFileLinkMapper
    {
        public static readonly PermanentFileLinkMapper Instance = new PermanentFileLinkMapper();

        /// <summary>The stand-in caches no file resolvers, so there is nothing to clear.</summary>
        public void ClearResolvers()
        {
        }
    }
}

namespace EPiServer.Web.Hosting
{
    public class VirtualPathHandler
    {
        public static VirtualPathHandler Instance { get; internal set; }

        public static VirtualPathUnifiedProvider PageFolderProvider { get; internal set; }

        public Dictionary<VirtualPathProvider, NameValueCollection> VirtualPathProviders { get; } = new Dictionary<VirtualPathProvider, NameValueCollection>();
    }

    public interface IFileResolver
    {
        bool ResolveFile(string virtualPath, out Guid id);
    }

    public interface IVersioningFile
    {
    }

    /// <summary>A provider of files under one virtual root, read from the folder "physicalPath" of the site.</summary>
    public abstract class VirtualPathUnifiedProvider : VirtualPathProvider
    {
        private readonly string _physicalPath;

        protected VirtualPathUnifiedProvider(string name, NameValueCollection configParameters)
        {
            ProviderName = name;
            VirtualPathRoot = SiteHost.VirtualPath.TrimEnd('/') + configParameters["virtualPath"].TrimStart('~');
            _physicalPath = Path.Combine(SiteHost.PhysicalPath, configParameters["physicalPath"]);
        }

        public string ProviderName { get; private set; }

        public string VirtualPathRoot { get; private set; }

        public new UnifiedDirectory GetDirectory(string virtualDir)
        {
            return new UnifiedDirectory(this, virtualDir);
        }

        internal string MapPath(string virtualPath)
        {
            return Path.Combine(_physicalPath, virtualPath.Substring(VirtualPathRoot.Length));
        }

        internal abstract UnifiedFile CreateFile(string virtualPath);
    }

    /// <summary>Plain folders: files carry no GUID and no summary.</summary>
    public class VirtualPathNativeProvider : VirtualPathUnifiedProvider
    {
        public VirtualPathNativeProvider(string name, NameValueCollection configParameters) : base(name, configParameters)
        {
        }

        internal override UnifiedFile CreateFile(string virtualPath)
        {
            return new UnifiedFile(this, virtualPath);
        }
    }

    /// <summary>Files carry the GUID and summary that the site's database holds for them.</summary>
    public class VirtualPathVersioningProvider : VirtualPathUnifiedProvider
    {
        public VirtualPathVersioningProvider(string name, NameValueCollection configParameters) : base(name, configParameters)
        {
        }

        internal override UnifiedFile CreateFile(string virtualPath)
        {
            var file = new VersioningFile(this, virtualPath);
            string[] record;
            if (SiteHost.Files.TryGetValue(virtualPath, out record))
            {
                file.Guid = new Guid(record[0]);
                foreach (var pair in record.Skip(1).Select(f => f.Split(new[] { '=' }, 2)))
                {
                    file.Summary.Dictionary[pair[0]] = pair[1];
                }
            }
            return file;
        }
    }

    public class UnifiedDirectory
    {
        internal UnifiedDirectory(VirtualPathUnifiedProvider provider, string virtualPath)
        {
            Provider = provider;
            VirtualPath = virtualPath.TrimEnd('/') + "/";
            Name = VirtualPath.TrimEnd('/').Split('/').Last();
            var entries = SiteHost.Acls.Where(a => a[0] == VirtualPath).ToList();
            ACL = new AccessControlList { IsInherited = entries.Count == 0 };
            if (entries.Count == 0)
            {
                ACL.AddEntry(new AccessControlEntry(EveryoneRole.RoleName, AccessLevel.Read));
            }
            entries.ForEach(a => ACL.AddEntry(new AccessControlEntry(a[1], (AccessLevel)Enum.Parse(typeof(AccessLevel), a[2]))));
        }

        public VirtualPathUnifiedProvider Provider { get; private set; }
        public string VirtualPath { get; private set; }
        public string Name { get; private set; }
        public AccessControlList ACL { get; private set; }

        public UnifiedFile[] GetFiles()
        {
            return Directory.GetFiles(Provider.MapPath(VirtualPath)).OrderBy(f => f)
                .Select(f => Provider.CreateFile(VirtualPath + Path.GetFileName(f))).ToArray();
        }

        public UnifiedDirectory[] GetDirectories()
        {
            return Directory.GetDirectories(Provider.MapPath(VirtualPath)).OrderBy(d => d)
                .Select(d => new UnifiedDirectory(Provider, VirtualPath + Path.GetFileName(d))).ToArray();
        }

        /// <summary>The page whose page folder (the first folder below the page-folder provider's root) holds the path.</summary>
        public static IContent GetOwnerContentFromVirtualPath(string virtualPath)
        {
            var root = VirtualPathHandler.PageFolderProvider.VirtualPathRoot;
            int folderId;
            if (!virtualPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !int.TryParse(virtualPath.Substring(root.Length).Split('/')[0], out folderId))
            {
                return null;
            }
            var repository = (ContentRepository)ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.List().OfType<PageData>().FirstOrDefault(p => p.PageFolderID == folderId);
        }
    }

    public class UnifiedFile
    {
        internal UnifiedFile(VirtualPathUnifiedProvider provider, string virtualPath)
        {
            Provider = provider;
            VirtualPath = virtualPath;
            Summary = new UnifiedSummary();
        }

        public VirtualPathUnifiedProvider Provider { get; private set; }
        public string VirtualPath { get; private set; }
        public UnifiedSummary Summary { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(VirtualPath); }
        }

        public string Extension
        {
            get { return Path.GetExtension(VirtualPath); }
        }

        public Stream Open(FileMode mode, FileAccess access)
        {
            return File.Open(Provider.MapPath(VirtualPath), mode, access);
        }

        public bool TryAsVersioningFile(out IVersioningFile versioningFile)
        {
            versioningFile = this as IVersioningFile;
            return versioningFile != null;
        }
    }

    public class VersioningFile : UnifiedFile, IVersioningFile
    {
        internal VersioningFile(VirtualPathUnifiedProvider provider, string virtualPath) : base(provider, virtualPath)
        {
        }

        public Guid Guid { get; internal set; }
    }

    public class UnifiedSummary
    {
        public UnifiedSummary()
        {
            Dictionary = new Hashtable();
        }

        public IDictionary Dictionary { get; private set; }
    }
}
