using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.ServiceLocation;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// The site's search keeps items in the dynamic data store that point at a media file by the
    /// file's identity (its GUID). Each item gets the content reference of the media that now carries
    /// that GUID. Status and errors are reported as VppConverter reports them.
    /// </summary>
    public class FindDdsConverter : VppConverter
    {
        private const string StoreName = "SearchFileItems";
        private IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        public FindDdsConverter(ConverterContext converterContext) : base(converterContext)
        {
        }

        public new void Convert()
        {
            var store = DynamicDataStoreFactory.Instance.GetStore(StoreName);
            if (store == null)
            {
                return;
            }
            foreach (PropertyBag item in store.ItemsAsPropertyBag())
            {
                try
                {
                    var fileId = (Guid)item["FileIdentity"];
                    IContent content;
                    try
                    {
                        content = _contentRepository.Get<IContent>(fileId);
                    }
                    catch (ContentNotFoundException)
                    {
                        HandleWarning(string.Format("No content carries the file identity {0} of a search item, the item is left as it is", fileId));
                        continue;
                    }
                    item["ContentLink"] = content.ContentLink;
                    store.Save(item);
                    HandleInfo(string.Format("Search item of file {0} now points at [{1}]", fileId, content.ContentLink));
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }
        }
    }
}
