/*
 * Drives a migration from a WinForms window: Connect loads the site's virtual path provider names
 * and file content types through a lazily created runtime proxy, and Migrate packs the checked
 * providers and option boxes into a ConverterContext and hands it to that proxy's Convert.
 * Progress reaches the status box through a StatusWriter that holds the UI SynchronizationContext.
 * When the writer raises Done, the proxy is released and every provider that converted without
 * failure is removed from the site's web.config. The proxy field is shared by these steps: Connect
 * and Done both dispose and clear it, so the next access builds a fresh one from the current site
 * path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using EPiServer;
using System.Configuration;
using System.Threading;
using EPiServer.Framework.Configuration;
using VppMigrationTool.Util;

namespace VppMigrationTool
{
    public partial class Converter : Form
    {
        public static BackgroundWorker BGThread;
        private RuntimeProxyWrapper _runtimeProxyWrapper = null;
        public Converter()
        {
            InitializeComponent();
            // make sure we are referencing the local EPiServer.dll and not the VPP Migration tools's EPiServer.dll. This
            // is because all EPiServer types in the tool resides in a different AppDomain than the converting. 
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // Appends the tool's assembly version to the window title.
            Text += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Serves EPiServer assemblies from the chosen site's bin folder, using only the simple
        /// name of the requested identity; for example "EPiServer.Framework, Version=...,
        /// Culture=neutral" resolves to sitePath\bin\EPiServer.Framework.dll. Returning null for
        /// any other name leaves the load to fail as it would without this handler.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("EPiServer"))
            {
                return Assembly.LoadFile(sitePath_txt.Text + "\\bin\\" + (new AssemblyName(args.Name)).Name + ".dll");
            }
            else
            {
                return null;
            }
        }
        private Dictionary<string, string> extensions = new Dictionary<string, string>();

        /// <summary>
        /// Creates the wrapper on first access and initializes its site proxy with the site path
        /// and "/" as the root. Because the site path is read only at creation, callers that need a
        /// different site must dispose the wrapper and set the field to null first, as FillSiteData
        /// does.
        /// </summary>
        private RuntimeProxyWrapper RuntimeProxyWrapper
        {
            get
            {
                if (_runtimeProxyWrapper == null)
                {
                    _runtimeProxyWrapper = new RuntimeProxyWrapper(sitePath_txt.Text);
                    _runtimeProxyWrapper.GetSiteProxy().Initialize(sitePath_txt.Text, "/");
                }

                return _runtimeProxyWrapper;
            }
        }

        /// <summary>
        /// Requires at least one checked provider and at least one content type in the list filled
        /// by FillSiteData.
        /// </summary>
        private bool ValidateParams()
        {
            if (vpps_lbx.CheckedItems.Count == 0)
            {
                MessageBox.Show("Select at least one Virtual Path Provider to migrate");
                return false;
            }
            else if (regFileData_lbx != null && regFileData_lbx.Items.Count == 0)
            {
                MessageBox.Show("Missing file Data type");
                return false;
            }
            else
                return true;
        }

        private void PreConverting()
        {
            status_txt.Clear();
            
        }

        private void connectToSite_btn_Click(object sender, EventArgs e)
        {
            FillSiteData();
        }

        /// <summary>
        /// Rebuilds both lists from a freshly created proxy so the data always matches the path now
        /// in the text box. Migrate stays disabled unless both lists end up non-empty, and every
        /// provider starts checked.
        /// </summary>
        private void FillSiteData()
        {
            try
            {
                // Connect is disabled while the proxy loads, and the finally block restores it
                // even after an exception or early return.
                connectToSite_btn.Enabled = false;
                connectToSite_btn.Text = "Connecting..";

                start_btn.Enabled = false;
                vpps_lbx.Items.Clear();
                regFileData_lbx.Items.Clear();

                // Drops the previous proxy so the property below reconnects using the current site
                // path.
                if (_runtimeProxyWrapper != null)
                {
                    _runtimeProxyWrapper.Dispose();
                    _runtimeProxyWrapper = null;
                }
                status_txt.Clear();

                vpps_lbx.Items.AddRange(this.RuntimeProxyWrapper.GetSiteProxy().GetVppNames().ToArray());
                regFileData_lbx.Items.AddRange(this.RuntimeProxyWrapper.GetSiteProxy().GetRegisteredFileData().ToArray());

                if (vpps_lbx.Items.Count == 0)
                {
                    MessageBox.Show("Cannot find any virtual path providers to migrate", 
                                    "Missing virtual path providers", MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
                    return;
                }
                if(regFileData_lbx.Items.Count == 0)
                {
                    MessageBox.Show("Cannot find any content types for files", 
                                    "Missing content types", MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
                    return;
                }

                start_btn.Enabled = true;
                // by default select all Vpps
                for (int i = 0; i < vpps_lbx.Items.Count; i++)
                {
                    vpps_lbx.SetItemChecked(i, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting is shown with its inner exceptions instead of
                // ending the application.
                new ExceptionDetails(ex).Show();
            }
            finally
            {
                connectToSite_btn.Enabled = true;
                connectToSite_btn.Text = "Connect";
            }
        }
        
        /// <summary>
        /// Checks run in order: no job already running, a site path is present, then the list
        /// checks in ValidateParams.
        /// </summary>
        private void migrate_btn_Click(object sender, EventArgs e)
        {
            if (IsBackGroundThreadRunning())
            {
                MessageBox.Show("Previous job should be completed before start another job.");
                return;
            }

            if (string.IsNullOrEmpty(sitePath_txt.Text))
            {
                MessageBox.Show("Site path is missing");
                return;
            }
            if (!this.ValidateParams())
            {
                return;
            }


            StartConverting();
        }

        private bool IsBackGroundThreadRunning()
        {
            return BGThread != null;
        }

        /// <summary>
        /// Copies the checked provider names and option states into a context, so later changes to
        /// the form do not alter a running conversion.
        /// </summary>
        private void StartConverting()
        {
            List<string> providerNames = new List<string>();
            foreach(string vppName in this.vpps_lbx.CheckedItems)
            {
                providerNames.Add(vppName);
            }


            ConverterContext converterContext = new ConverterContext
                                                    {
                                                        ProviderNames = providerNames.ToArray(),
                                                        KeepIdentity = keepIdentity_cbx.Checked,
                                                        KeepSummary = keepSummary_cbx.Checked,
                                                        ContinueOnError = continueOnError_cbx.Checked,
                                                        RunParallel = runParallel_checkBox.Checked,
                                                        CreateRootFolderPerVpp = rootFolder_cbox.Checked,
                                                        ConvertedItemInfo = new ConvertedItemInfo(providerNames)
                                                    };


            StatusHandler statusHandler = new StatusHandler();
            StatusWriter statusWriter = new StatusWriter();
            statusWriter.Done += new EventHandler<StatusEventArgs>(statusHandler_Done);
            statusWriter.StatusTextBox = status_txt;
            // Captured here because this runs in a click handler on the UI thread, giving the
            // writer a way back to that thread for the text box and progress bar.
            statusWriter.SynchronizationContext = SynchronizationContext.Current;
            statusWriter.ShowLog = showLog_cbx.Checked;
            statusWriter.Progress = progressBar1;

            statusHandler.StatusWriter = statusWriter;

            converterContext.StatusEventHandler =  statusHandler.SiteProxyInstance_StatusEventHandler;
            this.RuntimeProxyWrapper.GetSiteProxy().Convert(converterContext);
            // The bar was designed with a marquee speed of 0, which keeps it still; setting a
            // speed starts the animation.
            progressBar1.MarqueeAnimationSpeed = 20;
        }

        /// <summary>
        /// Runs when the writer reports completion, finishing the migration by releasing the proxy
        /// and editing the site configuration.
        /// </summary>
        void statusHandler_Done(object sender, StatusEventArgs e)
        {
            StatusWriter statusWriter = sender as StatusWriter;
            if (_runtimeProxyWrapper != null)
            {
                // The finally block clears the field even if Dispose throws, so the next access
                // still builds a new proxy.
                try
                {
                    _runtimeProxyWrapper.Dispose();
                }
                finally
                {
                    _runtimeProxyWrapper = null;
                }
            }

            // remove from site config
            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = Path.Combine(sitePath_txt.Text, "web.config");
            // Opens the site's web.config as an exe configuration through a file map so its
            // episerver.framework section can be edited outside the web host.
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            EPiServerFrameworkSection section = configuration.GetSection("episerver.framework") as EPiServerFrameworkSection;

            foreach (KeyValuePair<string, bool?> providerStatus in e.ConvertedItemInfo.ProviderStatus)
            {
                // A status with no value leaves the provider in config with no message; true
                // removes it and reports success; false keeps it and reports an error.
                if (providerStatus.Value.HasValue)
                {
                    if (providerStatus.Value.Value)
                    {
                        section.VirtualPathProviders.Remove(providerStatus.Key);
                        statusWriter.Write(new StatusEventArgs(State.Success,String.Format(CultureInfo.InvariantCulture, "VirtualPathProvider named '{0}' was successfully converted and removed from site config", providerStatus.Key), e.ConvertedItemInfo));
                    }
                    else
                    {
                        statusWriter.Write(new StatusEventArgs(State.Error, String.Format(CultureInfo.InvariantCulture, "VirtualPathProvider named '{0}' had failures during conversion and is leaved in site config", providerStatus.Key), e.ConvertedItemInfo));
                    }
                }
            }
            // Modified mode writes back only the changed settings, here the removed provider
            // entries.
            configuration.Save(ConfigurationSaveMode.Modified);

            // Invoke runs the change on the form's thread. Migrate stays disabled until Connect
            // runs again and rebuilds the lists.
            this.Invoke(new Action(() => { this.start_btn.Enabled = false; }));
        }




        #region Events

        private void Converter_Load(object sender, EventArgs e)
        {
            // Migrate is unusable until Connect has found providers and content types.
            start_btn.Enabled = false;
        }




        private void browseFolder_Click(object sender, EventArgs e)
        {
            // Show the FolderBrowserDialog.
            DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Accepts a folder only if it has bin\episerver.dll; otherwise a warning is shown
                // and the site path is left unchanged.
                if (!File.Exists(Path.Combine(folderBrowserDialog1.SelectedPath, "bin\\episerver.dll")))
                {
                    MessageBox.Show("The selected path is not an EPiServer site, cannot find a bin-folder with an EPiServer.dll",
                                    "Invalid folder",
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);                    
                }
                else
                {
                    sitePath_txt.Text = folderBrowserDialog1.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The list is built with SelectionMode None, so check marks are toggled here by hand. The
        /// item under the cursor is found by converting the screen mouse position to list
        /// coordinates and testing each item's rectangle.
        /// </summary>
        private void vpps_lbx_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < vpps_lbx.Items.Count; i++)
            {
                if (vpps_lbx.GetItemRectangle(i).Contains(vpps_lbx.PointToClient(Control.MousePosition)))
                {
                    switch (vpps_lbx.GetItemCheckState(i))
                    {
                        case CheckState.Checked:
                            vpps_lbx.SetItemCheckState(i, CheckState.Unchecked);
                            break;
                        case CheckState.Unchecked:
                        // An indeterminate item is treated like an unchecked one and becomes
                        // checked.
                        case CheckState.Indeterminate:
                            vpps_lbx.SetItemCheckState(i, CheckState.Checked);
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
