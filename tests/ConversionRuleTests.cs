/*
 * Checks the conversion options end to end. Each test works on its own copy of the site, runs
 * VppConverter on it with a ConverterContext, and then inspects the content repository, the soft
 * links, the SearchFileItems store, the database log and the statuses the run reported. Convert
 * calls SiteHost.Initialize on the copy before running, while ConvertAgain does not, so a second
 * run meets what the first one created. Every status from every run in a test lands in one queue,
 * so counts taken after a second run include the first run's messages. The last test calls the
 * window's Done handler directly and reads web.config afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Data.Dynamic;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using StandInSite.Models;
using VppMigrationTool.Util;
using Xunit;

namespace VppMigrationTool.Tests
{
    /// <summary>The rules the conversion rests on, run by VppConverter in this domain against a copy of the site.</summary>
    public class ConversionRuleTests
    {
        /// <summary>
        /// The provider list used when a context names none. The stopping case below expects
        /// SiteGlobalFiles to fail before SiteDocuments has a status, so the order matters.
        /// </summary>
        private static readonly string[] AllProviders = { "SiteGlobalFiles", "SiteDocuments", "SitePageFiles" };
        /// <summary>
        /// Concurrent, so that providers converted in parallel can report at the same time. Nothing
        /// clears it between runs within one test.
        /// </summary>
        private readonly ConcurrentQueue<StatusEventArgs> _statuses = new ConcurrentQueue<StatusEventArgs>();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh copy of the site.
        /// </summary>
        private readonly string _site = Site.Copy();

        private IContentRepository Repository
        {
            get { return ServiceLocator.Current.GetInstance<IContentRepository>(); }
        }

        private VppConverter Convert(ConverterContext context)
        {
            SiteHost.Initialize(_site, "/");
            return ConvertAgain(context);
        }

        private VppConverter ConvertAgain(ConverterContext context)
        {
            context.ProviderNames = context.ProviderNames ?? AllProviders;
            // A new ConvertedItemInfo for each run makes the counters count that run only. The
            // rerun test's zero folders and files rely on this.
            context.ConvertedItemInfo = new ConvertedItemInfo(context.ProviderNames);
            context.StatusEventHandler = _statuses.Enqueue;
            var converter = new VppConverter(context);
            converter.Convert();
            // The last status must be the done one, so the run reported to the end even when some
            // files failed.
            Assert.True(_statuses.Last().IsDone);
            return converter;
        }

        private IContent Find(ContentReference root, params string[] segments)
        {
            // Walks the segments from the folder at root, one child lookup per segment. For
            // example, FindGlobal("documents", "report.pdf") goes from the global assets folder to
            // "documents" and then to "report.pdf". Once a lookup gives null, the rest pass null
            // along instead of throwing.
            return segments.Aggregate((IContent)Repository.Get<ContentFolder>(root), (c, s) => c == null ? null : Repository.GetBySegment(c.ContentLink, s, NullLanguageSelector.Instance));
        }

        private IContent FindGlobal(params string[] segments)
        {
            return Find(SiteDefinition.Current.GlobalAssetsRoot, segments);
        }

        [Fact]
        public void KeepIdentity_and_KeepSummary_keep_the_files_guid_and_author_and_links_and_store_items_follow_it()
        {
            string data = Path.Combine(_site, "App_Data", "database.txt");
            // Gives a second page the name of another page, the case the namesake asserts below
            // check.
            File.WriteAllText(data, File.ReadAllText(data).Replace("\tNews", "\tAbout us"));
            Convert(new ConverterContext { KeepIdentity = true, KeepSummary = true, ContinueOnError = true });

            var report = Assert.IsType<GenericMedia>(FindGlobal("documents", "report.pdf"));
            Assert.Equal(new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7"), report.ContentGuid);
            Assert.Equal("Ann Lee", report.Author);
            // The blob the media points at must hold the same bytes as the source file. Its path
            // under App_Data/blobs comes from the blob ID's absolute path.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_site, "App_Data", "Global", "Documents", "report.pdf")),
                File.ReadAllBytes(Path.Combine(_site, "App_Data", "blobs", report.BinaryData.ID.AbsolutePath.TrimStart('/'))));
            Assert.IsType<ImageFile>(FindGlobal("images", "logo.png"));
            // No media type lists "txt", so these files are expected in GenericMedia, whose
            // extensions include "*".
            Assert.IsType<GenericMedia>(FindGlobal("documents", "archive", "notes.txt"));
            Assert.IsType<GenericMedia>(FindGlobal("readme.txt"));

            // page-folder files go to the owner page's content asset folder
            var page = Repository.Get<PageData>(new ContentReference(5));
            var assets = Repository.Get<ContentAssetFolder>(page.ContentAssetsID);
            Assert.Equal(page.ContentGuid, assets.ContentOwnerID);
            Assert.NotNull(Repository.GetBySegment(assets.ContentLink, "brochure.pdf", NullLanguageSelector.Instance));
            // a page of the same name gets an asset folder of its own
            var namesake = Repository.Get<PageData>(new ContentReference(6));
            Assert.NotEqual(page.ContentAssetsID, namesake.ContentAssetsID);
            Assert.NotNull(Find(Repository.Get<ContentAssetFolder>(namesake.ContentAssetsID).ContentLink, "photos", "team.jpg"));

            var links = ServiceLocator.Current.GetInstance<ContentSoftLinkRepository>().List().ToList();
            // Only the soft link carrying the kept GUID is pointed at the media. A link with a
            // GUID that matches no file stays empty and gives the single warning checked at the
            // end, and so does a link not in the "~/link/" form.
            Assert.Equal(report.ContentLink, links.Single(l => l.Url.Contains("7c9e6679")).ReferencedContentLink);
            Assert.Null(links.Single(l => l.Url.Contains("0b0e1d2c")).ReferencedContentLink);
            Assert.Null(links.Single(l => !l.Url.StartsWith("~/link/")).ReferencedContentLink);

            var items = DynamicDataStoreFactory.Instance.GetStore("SearchFileItems").ItemsAsPropertyBag().ToList();
            // Only the store item whose FileIdentity equals the kept GUID gains a ContentLink. The
            // other item is left without that key.
            Assert.Equal(report.ContentLink, items.Single(i => i["FileIdentity"].Equals(report.ContentGuid))["ContentLink"]);
            Assert.False(items.Single(i => !i["FileIdentity"].Equals(report.ContentGuid)).ContainsKey("ContentLink"));
            Assert.Single(_statuses, s => s.State == State.Warn && s.Message.Contains("0b0e1d2c"));
        }

        [Fact]
        public void Without_KeepIdentity_and_KeepSummary_media_get_new_guids_and_no_link_or_store_item_changes()
        {
            Convert(new ConverterContext { KeepIdentity = false, KeepSummary = false, ContinueOnError = true });

            var report = Assert.IsType<GenericMedia>(FindGlobal("documents", "report.pdf"));
            Assert.NotEqual(new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7"), report.ContentGuid);
            Assert.Null(report.Author);
            Assert.All(ServiceLocator.Current.GetInstance<ContentSoftLinkRepository>().List(), l => Assert.Null(l.ReferencedContentLink));
            Assert.All(DynamicDataStoreFactory.Instance.GetStore("SearchFileItems").ItemsAsPropertyBag(), i => Assert.False(i.ContainsKey("ContentLink")));
            // Even with nothing re-pointed, the run is expected to report exactly two warnings.
            Assert.Equal(2, _statuses.Count(s => s.State == State.Warn));
        }

        [Fact]
        public void A_rerun_reuses_folders_by_segment_and_skips_files_whose_guid_already_exists()
        {
            var first = Convert(new ConverterContext { KeepIdentity = true, ContinueOnError = true, RunParallel = true });
            // RunParallel alone still gives one degree of parallelism, against -1 when each
            // provider has a root folder of its own.
            Assert.Equal(1, first.MaxDegreeOfParallelism);
            var documents = FindGlobal("documents");

            var context = new ConverterContext { KeepIdentity = true, ContinueOnError = true };
            ConvertAgain(context);
            Assert.Equal(0, context.ConvertedItemInfo.NumberOfContentFolder);
            Assert.Equal(0, context.ConvertedItemInfo.NumberOfFileData);
            // The count covers both runs, since the queue is shared. Seven warnings match the
            // seven files that a full run creates.
            Assert.Equal(7, _statuses.Count(s => s.State == State.Warn && s.Message.Contains("already exists")));
            // The second run reuses the first run's folder found by segment instead of creating a
            // new one.
            Assert.Equal(documents.ContentLink, FindGlobal("documents").ContentLink);

            // without KeepIdentity, and below a subfolder for each provider, files are found by their path
            Convert(new ConverterContext { ContinueOnError = true, CreateRootFolderPerVpp = true });
            var byPath = new ConverterContext { ContinueOnError = true, CreateRootFolderPerVpp = true };
            ConvertAgain(byPath);
            Assert.Equal(0, byPath.ConvertedItemInfo.NumberOfFileData);
        }

        [Fact]
        public void A_subfolder_for_each_provider_lets_providers_run_in_parallel_and_copies_folder_rights()
        {
            var converter = Convert(new ConverterContext { KeepIdentity = true, ContinueOnError = true, RunParallel = true, CreateRootFolderPerVpp = true });

            Assert.Equal(-1, converter.MaxDegreeOfParallelism);
            Assert.NotNull(FindGlobal("global", "documents", "report.pdf"));
            Assert.NotNull(FindGlobal("documents", "manuals", "guide.docx"));
            string log = Site.DatabaseLog(_site);
            // An empty inherited list prints as "IsInherited=True " followed by nothing, so the
            // line ends right after the space. Carriage returns are removed so that the match
            // holds whatever line ending the log uses.
            Assert.Contains("acl saved: " + FindGlobal("global").ContentLink + " Replace IsInherited=True \n", log.Replace("\r", ""));
            // The entries recorded for the source folder are carried over to the matching content
            // folder.
            Assert.Contains("acl saved: " + FindGlobal("global", "documents").ContentLink + " Replace IsInherited=False Administrators:FullAccess,WebEditors:Edit", log);
        }

        [Fact]
        public void ContinueOnError_goes_on_after_a_failing_file_and_without_it_the_provider_fails_and_the_rest_stops()
        {
            string data = Path.Combine(_site, "App_Data", "database.txt");
            // Adds a ContentTypeID that is not a number to one file's summary, so that file fails
            // when KeepSummary copies the summary.
            File.WriteAllText(data, File.ReadAllText(data).Replace("Author=Bo Berg", "Author=Bo Berg\tContentTypeID=seven"));

            var going = new ConverterContext { KeepSummary = true, ContinueOnError = true };
            Convert(going);
            // With ContinueOnError the failing file costs a single error status, and every
            // provider still ends with status true.
            Assert.Equal(7, going.ConvertedItemInfo.NumberOfFileData);
            Assert.True(going.ConvertedItemInfo.ProviderStatus.Values.All(v => v == true));
            Assert.Single(_statuses, s => s.State == State.Error);

            var stopping = new ConverterContext { KeepSummary = true, ContinueOnError = false };
            Convert(stopping);
            // Without ContinueOnError the first provider ends false and the later ones never get a
            // status. So the images folder, which the image provider's run would create, is
            // missing.
            Assert.False(stopping.ConvertedItemInfo.ProviderStatus["SiteGlobalFiles"]);
            Assert.Null(stopping.ConvertedItemInfo.ProviderStatus["SiteDocuments"]);
            Assert.Null(FindGlobal("images"));
        }

        [Fact]
        public void Done_removes_only_the_providers_whose_status_is_true_from_web_config()
        {
            // SitePageFiles keeps the status ConvertedItemInfo starts it with, so it stands for a
            // provider that was never converted.
            var info = new ConvertedItemInfo(AllProviders);
            info.ProviderStatus["SiteGlobalFiles"] = false;
            info.ProviderStatus["SiteDocuments"] = true;
            using (var form = new Converter())
            {
                form.Show();
                Site.Control<TextBox>(form, "sitePath_txt").Text = _site;
                Converter.BGThread = new BackgroundWorker(); // a job in progress: the Done messages are queued
                try
                {
                    // The handler is private, so it is reached by reflection with a done status
                    // carrying this info.
                    typeof(Converter).GetMethod("statusHandler_Done", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form, new object[] { new StatusWriter(), new StatusEventArgs(State.Info, "Done", info) { IsDone = true } });
                }
                finally
                {
                    // BGThread and the message queue are static. They are reset here so that later
                    // tests do not meet this job or its queued messages.
                    Converter.BGThread = null;
                    StatusEventArgs queued;
                    while (StatusWriter._messages.TryDequeue(out queued))
                    {
                    }
                }
            }
            var names = XDocument.Load(Path.Combine(_site, "web.config")).Descendants("add").Select(a => (string)a.Attribute("name"));
            // The provider that failed and the one never converted stay in web.config. Only
            // SiteDocuments, whose status is true, is removed.
            Assert.Equal(new[] { "SiteGlobalFiles", "SitePageFiles" }, names);
        }
    }
}
