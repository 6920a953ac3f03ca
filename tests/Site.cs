using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The jobs share static state (the status worker, the stand-in's site), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VppMigrationTool.Tests
{
    /// <summary>A fresh copy of the sample site that the build assembles in stubs/bin/site.</summary>
    internal static class Site
    {
        public static string Copy()
        {
            string source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "bin", "site"));
            string target = Path.Combine(Path.GetTempPath(), "vppsite-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = target + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        public static string DatabaseLog(string site)
        {
            string path = Path.Combine(site, "App_Data", "database.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Runs the action, then the message loop until the condition holds; modal dialogs that open
        /// meanwhile are answered OK and counted.
        /// </summary>
        public static int Run(Action action, Func<bool> condition)
        {
            int answered = 0;
            DateTime end = DateTime.Now.AddSeconds(60);
            using (var closer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => { answered++; f.DialogResult = DialogResult.OK; });
                closer.Start();
                action();
                while (!condition() && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            Assert.True(condition(), "timed out");
            return answered;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
