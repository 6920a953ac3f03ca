// Stand-in for the CMS's content model and content repository: a plain in-memory store, written from
// the tool's calls. Not the CMS itself; every save is recorded in the site's App_Data/database.log.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace EPiServer
{
    public class EPiServerException : Exception
    {
        public EPiServerException(string message) : base(message)
        {
        }
    }

    public interface IContentRepository
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
        T Get<T>(Guid contentGuid) where T : IContent;
        T Get<T>(Guid contentGuid, ILanguageSelector selector) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent;
        IContent GetBySegment(ContentReference parentLink, string urlSegment, ILanguageSelector selector);
        T GetDefault<T>(ContentReference parentLink, ILanguageSelector selector) where T : IContent;
        T GetDefault<T>(ContentReference parentLink, int contentTypeID, ILanguageSelector selector) where T : IContent;
        ContentReference Save(IContent content, SaveAction action, AccessLevel access);
    }

    /// <summary>Keeps all content of the site in memory, by ID.</summary>
    public class ContentRepository : IContentRepository
    {
        private readonly Dictionary<int, IContent> _contents = new Dictionary<int, IContent>();
        private int _lastId;

        public T Get<T>(ContentReference contentLink) where T : IContent
        {
            lock (_contents)
            {
                IContent content;
                if (contentLink == null || !_contents.TryGetValue(contentLink.ID, out content))
                {
                    throw new ContentNotFoundException("Content with id " + contentLink + " was not found");
                }
                // A stored item that is not a T makes this cast throw InvalidCastException in this
                // stub, where the CMS throws its TypeMismatchException.
                return (T)content;
            }
        }

        public T Get<T>(Guid contentGuid) where T : IContent
        {
            lock (_contents)
            {
                var content = _contents.Values.FirstOrDefault(c => c.ContentGuid == contentGuid);
                if (content == null)
                {
                    throw new ContentNotFoundException("Content with guid " + contentGuid + " was not found");
                }
                return (T)content;
            }
        }

        public T Get<T>(Guid contentGuid, ILanguageSelector selector) where T : IContent
        {
            // The language selector is ignored in this stub, so the first content found with the
            // GUID is returned whatever its language, while the CMS uses the selector to pick a
            // language branch.
            return Get<T>(contentGuid);
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent
        {
            lock (_contents)
            {
                return _contents.Values.Where(c => contentLink.Equals(c.ParentLink)).OfType<T>().ToList();
            }
        }

        public IContent GetBySegment(ContentReference parentLink, string urlSegment, ILanguageSelector selector)
        {
            return GetChildren<ContentData>(parentLink).FirstOrDefault(c => c.RouteSegment == urlSegment);
        }

        public T GetDefault<T>(ContentReference parentLink, ILanguageSelector selector) where T : IContent
        {
            return (T)CreateDefault(typeof(T), parentLink);
        }

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID, ILanguageSelector selector) where T : IContent
        {
            var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(contentTypeID);
            return (T)CreateDefault(contentType.ModelType, parentLink);
        }

        private static IContent CreateDefault(Type modelType, ContentReference parentLink)
        {
            var content = (IContent)Activator.CreateInstance(modelType);
            content.ParentLink = parentLink;
            content.ContentGuid = Guid.NewGuid();
            content.ContentTypeID = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(modelType).ID;
            return content;
        }

        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            // This stub ignores the save action and the access level: nothing is versioned,
            // published or checked against access rights, while the CMS throws
            // AccessDeniedException when the current user lacks the access level asked for.
            Store(content);
            DatabaseLog.Write("content saved: {0} {1}", content.GetType().Name, content);
            return content.ContentLink;
        }

        /// <summary>
        /// Gives new content its reference, GUID and a route segment unique among its siblings, and
        /// replaces what was stored under that reference before.
        /// </summary>
        internal void Store(IContent content)
        {
            lock (_contents)
            {
                if (content.ContentLink == null)
                {
                    content.ContentLink = new ContentReference(++_lastId);
                }
                _lastId = Math.Max(_lastId, content.ContentLink.ID);
                if (content.ContentGuid == Guid.Empty)
                {
                    content.ContentGuid = Guid.NewGuid();
                }
                var routable = content as ContentData;
                if (routable != null && routable.RouteSegment == null && content.ParentLink != null)
                {
                    var segment = UrlSegment.GetUrlFriendlySegment(content.Name);
                    var taken = GetChildren<ContentData>(content.ParentLink).Where(c => c.ContentLink.ID != content.ContentLink.ID).Select(c => c.RouteSegment).ToList();
                    routable.RouteSegment = segment;
                    for (int i = 2; taken.Contains(routable.RouteSegment); i++)
                    {
                        routable.RouteSegment = segment + i;
                    }
                }
                _contents[content.ContentLink.ID] = content;
            }
        }

        internal IEnumerable<IContent> List()
        {
            lock (_contents)
            {
                return _contents.Values.ToList();
            }
        }
    }
}

namespace EPiServer.Core
{
    [Serializable]
    public class ContentReference
    {
        public ContentReference(int id, int workId = 0)
        {
            ID = id;
            WorkID = workId;
        }

        public int ID { get; private set; }

        public int WorkID { get; private set; }

        public ContentReference ToReferenceWithoutVersion()
        {
            return new ContentReference(ID);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ContentReference;
            // Equality here compares only ID and WorkID, because this stub has no provider name;
            // the CMS's ContentReference also compares ProviderName.
            return other != null && other.ID == ID && other.WorkID == WorkID;
        }

        public override int GetHashCode()
        {
            return ID ^ (WorkID << 16);
        }

        public override string ToString()
        {
            return WorkID == 0 ? ID.ToString() : ID + "_" + WorkID;
        }
    }

    public interface IContent
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        int ContentTypeID { get; set; }
    }

    public interface IReadOnly
    {
        object CreateWritableClone();
    }

    public interface IResourceable
    {
        Guid ContentAssetsID { get; set; }
    }

    public interface IContentAsset
    {
        Guid ContentOwnerID { get; set; }
    }

    public interface ILanguageSelector
    {
    }

    public class NullLanguageSelector : ILanguageSelector
    {
        public static readonly NullLanguageSelector Instance = new NullLanguageSelector();
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(string message) : base(message)
        {
        }
    }

    public abstract class ContentData : IContent, IReadOnly
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; }
        public Guid ContentGuid { get; set; }
        public int ContentTypeID { get; set; }
        public string RouteSegment { get; set; }

        public ContentData CreateWritableClone()
        {
            return (ContentData)MemberwiseClone();
        }

        object IReadOnly.CreateWritableClone()
        {
            return CreateWritableClone();
        }

        /// <summary>Every public property, as database.log records it.</summary>
        public override string ToString()
        {
            return string.Join(" ", GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(this, null)));
        }
    }

    public class ContentFolder : ContentData
    {
        private AccessControlList _acl;

        public AccessControlList GetContentSecurityDescriptor()
        {
            return _acl ?? (_acl = new AccessControlList { IsInherited = true });
        }
    }

    public class ContentAssetFolder : ContentFolder, IContentAsset
    {
        public Guid ContentOwnerID { get; set; }
    }

    public class PageData : ContentData, IResourceable
    {
        public Guid ContentAssetsID { get; set; }
        public int PageFolderID { get; set; }
    }

    public abstract class MediaData : ContentData
    {
        public Uri BinaryDataContainer
        {
            // This stub builds the container from the content GUID with the scheme blob, while the
            // CMS uses its own epi.fx.blob scheme for blob URIs.
            get { return new Uri("blob://default/" + ContentGuid.ToString("N") + "/"); }
        }

        public Blob BinaryData { get; set; }
    }
}
