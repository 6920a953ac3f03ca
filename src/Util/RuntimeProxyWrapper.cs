using System;
using System.IO;

namespace VppMigrationTool.Util
{
    /// <summary>
    /// Runs the site in an AppDomain of its own: the site folder as its base, its bin folder to load
    /// the CMS from, and its web.config as the configuration file. Disposing unloads the domain.
    /// </summary>
    public class RuntimeProxyWrapper : IDisposable
    {
        private AppDomain _siteDomain;
        private readonly SiteProxy _siteProxy;

        public RuntimeProxyWrapper(string sitePath)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = sitePath,
                PrivateBinPath = "bin",
                ConfigurationFile = Path.Combine(sitePath, "web.config"),
                // The site domain loads its own copy of the tool. Mono shares an assembly's resolved
                // references between domains, so the tool's domain would otherwise bind to the site
                // domain's EPiServer.dll, not to the one that Converter's resolver loads.
                ShadowCopyFiles = "true",
                ShadowCopyDirectories = Path.GetDirectoryName(typeof(SiteProxy).Assembly.Location)
            };
            _siteDomain = AppDomain.CreateDomain("Site " + sitePath, null, setup);
            _siteProxy = (SiteProxy)_siteDomain.CreateInstanceFromAndUnwrap(typeof(SiteProxy).Assembly.Location, typeof(SiteProxy).FullName);
        }

        public SiteProxy GetSiteProxy()
        {
            return _siteProxy;
        }

        public void Dispose()
        {
            if (_siteDomain != null)
            {
                AppDomain.Unload(_siteDomain);
                _siteDomain = null;
            }
        }
    }
}
