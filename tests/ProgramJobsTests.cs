/*
 * Drives the Converter window and the ExceptionDetails dialog the way a user would. Each test
 * shows a form so its controls exist, finds controls by name with Site.Control, sets text and
 * clicks buttons. It then checks the controls and, for a migration, web.config, the database log
 * and the blobs. Connected is the shared first step for several tests: it points a shown window at
 * a folder and presses Connect. Members that no control exposes, the folder dialog and the list's
 * OnClick, are reached by reflection. Tests that need a site work on their own copy.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using VppMigrationTool.Util;
using Xunit;

namespace VppMigrationTool.Tests
{
    /// <summary>The program's jobs, driven through its window as a user would.</summary>
    public class ProgramJobsTests
    {
        [Fact]
        public void Start_opens_the_window_titled_with_the_version_and_Migrate_disabled()
        {
            using (var form = new Converter())
            {
                form.Show();
                // The title is the fixed tool name followed by the assembly's version.
                Assert.Equal("Virtual Path Provider Migration Tool " + typeof(Converter).Assembly.GetName().Version, form.Text);
                // Migrate stays disabled until a Connect succeeds, as the Connect tests below
                // show.
                Assert.False(Site.Control<Button>(form, "start_btn").Enabled);
            }
        }

        [Fact]
        public void ExceptionDetails_lists_the_message_the_stack_trace_and_each_inner_exception_and_OK_closes_it()
        {
            Exception error;
            try
            {
                // The exception is thrown and caught so that its StackTrace is filled in. An
                // exception that was never thrown has a null StackTrace.
                throw new InvalidOperationException("outer", new ArgumentException("middle", new IOException("innermost")));
            }
            catch (Exception e)
            {
                error = e;
            }
            var details = new ExceptionDetails(error);
            details.Show();
            string text = Site.Control<TextBox>(details, "lblStacktrace").Text;
            Assert.Equal("outer", details.Text);
            Assert.Contains(error.StackTrace, text);
            // Two inner exceptions give two separators. Splitting the text on them yields three
            // parts, and three minus one is two.
            Assert.Equal(2, text.Split(new[] { "--- Inner exception ---" }, StringSplitOptions.None).Length - 1);
            // The messages appear from the outermost exception to the innermost.
            Assert.True(text.IndexOf("outer") < text.IndexOf("middle") && text.IndexOf("middle") < text.IndexOf("innermost"));
            Site.Control<Button>(details, "btnOK").PerformClick();
            // OK closes the dialog, and closing a form shown without ShowDialog disposes it.
            Assert.True(details.IsDisposed);
        }

        [Fact]
        public void Browse_takes_a_site_folder_and_warns_about_any_other()
        {
            string site = Site.Copy();
            using (var form = new Converter())
            {
                form.Show();
                // The dialog is a private field, so reflection fetches it and SelectedPath is
                // preset before Browse opens it.
                var dialog = (FolderBrowserDialog)typeof(Converter).GetField("folderBrowserDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                var sitePath = Site.Control<TextBox>(form, "sitePath_txt");
                dialog.SelectedPath = Path.Combine(site, "App_Data");
                Assert.Equal(2, Site.Run(Site.Control<Button>(form, "browseFolder").PerformClick, () => true));
                // App_Data is not a site folder, so the path box stays empty.
                Assert.Equal("", sitePath.Text);
                dialog.SelectedPath = site;
                Assert.Equal(1, Site.Run(Site.Control<Button>(form, "browseFolder").PerformClick, () => true));
                Assert.Equal(site, sitePath.Text);
            }
        }

        [Fact]
        public void Connect_lists_the_sites_providers_all_checked_and_its_media_types_and_enables_Migrate()
        {
            using (var form = Connected(Site.Copy()))
            {
                var providers = Site.Control<CheckedListBox>(form, "vpps_lbx");
                Assert.Equal(new[] { "SiteGlobalFiles", "SiteDocuments", "SitePageFiles" }, providers.Items.Cast<string>());
                Assert.Equal(3, providers.CheckedItems.Count);
                // The order of the media types is not part of the check, so the names are sorted
                // before comparing.
                Assert.Equal(new[] { "GenericMedia", "ImageFile" }, Site.Control<ListBox>(form, "regFileData_lbx").Items.Cast<string>().OrderBy(n => n));
                Assert.True(Site.Control<Button>(form, "start_btn").Enabled);
            }
        }

        [Fact]
        public void Connect_to_a_folder_without_a_site_opens_ExceptionDetails_and_Connect_works_again_afterwards()
        {
            // A GUID in the name gives each run its own empty folder.
            string noSite = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nosite-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var form = Connected(noSite))
            {
                // The failed connect is expected to open exactly one ExceptionDetails window.
                // Closing it leaves the main window free for the second attempt.
                Application.OpenForms.OfType<ExceptionDetails>().Single().Close();
                Assert.Empty(Site.Control<CheckedListBox>(form, "vpps_lbx").Items);
                Assert.False(Site.Control<Button>(form, "start_btn").Enabled);

                // A second connect on the same window succeeds, so a failed one leaves the window
                // usable.
                Site.Control<TextBox>(form, "sitePath_txt").Text = Site.Copy();
                Site.Control<Button>(form, "connectToSite_btn").PerformClick();
                Assert.Equal(3, Site.Control<CheckedListBox>(form, "vpps_lbx").Items.Count);
                Assert.True(Site.Control<Button>(form, "start_btn").Enabled);
            }
        }

        [Fact]
        public void One_click_on_a_provider_toggles_its_check()
        {
            using (var form = Connected(Site.Copy()))
            {
                var providers = Site.Control<CheckedListBox>(form, "vpps_lbx");
                Rectangle item = providers.GetItemRectangle(1);
                // EventArgs.Empty carries no mouse position, so the cursor is placed over item 1,
                // 20 pixels in and halfway down, before each call.
                Cursor.Position = providers.PointToScreen(new Point(item.X + 20, item.Y + item.Height / 2));
                MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);

                onClick.Invoke(providers, new object[] { EventArgs.Empty });
                // One click unchecks only item 1. The second click checks it again, giving three
                // checked items.
                Assert.Equal(new[] { true, false, true }, Enumerable.Range(0, 3).Select(providers.GetItemChecked));
                onClick.Invoke(providers, new object[] { EventArgs.Empty });
                Assert.Equal(3, providers.CheckedItems.Count);
            }
        }

        [Fact]
        public void Migrate_converts_the_checked_providers_reports_progress_and_removes_them_from_web_config()
        {
            string site = Site.Copy();
            // Taking one second off the start lets a log file stamped in the same second still
            // count as written by this run.
            DateTime started = DateTime.Now.AddSeconds(-1);
            using (var form = Connected(site))
            {
                // Under xunit the test thread has no Windows Forms context of its own.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                var start = Site.Control<Button>(form, "start_btn");
                var progress = Site.Control<ProgressBar>(form, "progressBar1");
                // A marquee speed of 20 right after the click shows that the job is running. A
                // speed of 0 with no background worker left marks its end.
                Assert.Equal(1, Site.Run(() =>
                {
                    start.PerformClick();
                    Assert.Equal(20, progress.MarqueeAnimationSpeed);
                }, () => progress.MarqueeAnimationSpeed == 0 && Converter.BGThread == null));

                // Migrate is expected to stay disabled after the run.
                Assert.False(start.Enabled);
                string status = Site.Control<TextBox>(form, "status_txt").Text;
                Assert.Contains("Creating file /PageFiles/2/Photos/team.jpg", status);
                Assert.Contains("Done", status);
                Assert.Contains("FileContent: 7", status);
                // Picks the newest MigratingVPP log in the working directory that was written
                // since the start of this test.
                string log = new DirectoryInfo(".").GetFiles("MigratingVPP*.log").Where(f => f.LastWriteTime >= started).OrderBy(f => f.LastWriteTime).Last().FullName;
                Assert.Contains("Creating file /Global/Documents/report.pdf", File.ReadAllText(log));

                // Seven recorded rows and seven blobs match the seven files. Every provider
                // succeeded, so web.config keeps none of them.
                Assert.Equal(7, Site.DatabaseLog(site).Split('\n').Count(l => l.StartsWith("sql: INSERT INTO [dbo].[_MigratedVPPFiles]")));
                Assert.Equal(7, Directory.GetFiles(Path.Combine(site, "App_Data", "blobs"), "*", SearchOption.AllDirectories).Length);
                Assert.Empty(XDocument.Load(Path.Combine(site, "web.config")).Descendants("add"));
            }
        }

        private static Converter Connected(string sitePath)
        {
            // The window is returned shown and connected, and the caller's using block disposes
            // it.
            var form = new Converter();
            form.Show();
            Site.Control<TextBox>(form, "sitePath_txt").Text = sitePath;
            Site.Control<Button>(form, "connectToSite_btn").PerformClick();
            return form;
        }
    }
}
