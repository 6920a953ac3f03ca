// The stand-in site's own media types. A real site ships them in an assembly of its own; here they are
// compiled into the stand-in EPiServer.dll, whose content type repository lists them.
using EPiServer.Core;
using EPiServer.Web;

namespace StandInSite.Models
{
    [MediaExtensions("jpg", "jpeg", "png", "gif")]
    public class ImageFile : MediaData
    {
    }

    /// <summary>Documents, and any file whose extension no other media type takes.</summary>
    [MediaExtensions("*", "pdf", "docx")]
    public class GenericMedia : MediaData
    {
        public string Author { get; set; }
    }
}
