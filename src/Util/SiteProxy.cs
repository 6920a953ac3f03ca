using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Web.Hosting;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// Lives in the site's AppDomain (see RuntimeProxyWrapper); the tool calls it through a proxy.
    /// </summary>
    public class SiteProxy : MarshalByRefObject
    {
        public SiteProxy()
        {
            // The converter context and status handler are deserialized in this domain, so the tool's
            // own assembly, and log4net beside it, must resolve here although the site's bin lacks them.
            AppDomain.CurrentDomain.AssemblyResolve += ToolAssemblyResolve;
        }

        private static Assembly ToolAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly tool = typeof(SiteProxy).Assembly;
            string name = new AssemblyName(args.Name).Name;
            if (name == tool.GetName().Name)
            {
                return tool;
            }
            // CodeBase, not Location: the tool runs from a shadow copy here (see RuntimeProxyWrapper)
            string path = Path.Combine(Path.GetDirectoryName(new Uri(tool.CodeBase).LocalPath), name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        /// <summary>The proxy lives as long as its domain, however long the user waits between calls.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Starts the site's CMS in this domain.</summary>
        public void Initialize(string physicalPath, string virtualPath)
        {
            SiteHost.Initialize(physicalPath, virtualPath);
        }

        /// <summary>The names of the site's unified providers, as VppConverter finds them.</summary>
        public string[] GetVppNames()
        {
            return VirtualPathHandler.Instance.VirtualPathProviders.Keys.OfType<VirtualPathUnifiedProvider>().Select(p => p.ProviderName).ToArray();
        }

        /// <summary>The names of the site's media content types.</summary>
        public string[] GetRegisteredFileData()
        {
            return ServiceLocator.Current.GetInstance<IContentTypeRepository>().List()
                .Where(t => typeof(MediaData).IsAssignableFrom(t.ModelType)).Select(t => t.Name).ToArray();
        }

        /// <summary>Runs the conversion on a background thread and returns at once; it reports through the context.</summary>
        public void Convert(ConverterContext context)
        {
            new Thread(() => new VppConverter(context).Convert()) { IsBackground = true }.Start();
        }
    }
}
