using System;
using System.IO;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// Content keeps each link it holds as a soft link. A link to a provider file is the file's
    /// permanent link, ~/link/&lt;file guid&gt;.&lt;extension&gt;, and references no content; after the
    /// conversion it references the content that now carries that GUID.
    /// </summary>
    public class SoftLinkUpdater
    {
        private const string PermanentLinkPrefix = "~/link/";

        public void UpdateReferencedContent()
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var softLinkRepository = ServiceLocator.Current.GetInstance<ContentSoftLinkRepository>();
            foreach (SoftLink softLink in softLinkRepository.List())
            {
                Guid fileGuid;
                if (softLink.ReferencedContentLink != null
                    || !softLink.Url.StartsWith(PermanentLinkPrefix, StringComparison.OrdinalIgnoreCase)
                    || !Guid.TryParse(Path.GetFileNameWithoutExtension(softLink.Url), out fileGuid))
                {
                    continue;
                }
                try
                {
                    softLink.ReferencedContentLink = contentRepository.Get<IContent>(fileGuid).ContentLink;
                    softLinkRepository.Save(softLink);
                }
                catch (ContentNotFoundException)
                {
                    // no content carries the GUID (the file was not migrated with its identity), the link stays
                }
            }
        }
    }
}
