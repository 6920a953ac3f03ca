/*
 * Migrates files and folders held by unified virtual path providers into CMS content. Folders
 * become content folders, or page-owned asset folders for the page-folder provider, and files
 * become media items with their bytes copied into new blobs. Convert creates a log table, resets
 * route segments under every site's asset roots, then walks each named provider recursively
 * through DirectoryConverter, HandleUnifiedFiles and HandleUnifiedDirectory before running
 * soft-link and DDS follow-up passes. Providers, folders and files can be processed in parallel,
 * so the shared ConverterContext counters are bumped with Interlocked. Errors go through
 * HandleException, which sets a shared stop flag and reports to the status handler.
 */
using System.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Hosting;
using log4net;
using EPiServer.Framework.Blobs;
using EPiServer.BaseLibrary.IO;
using System.Collections.Concurrent;
using System.Reflection;
using EPiServer.Data;

namespace VppMigrationTool.Util
{

    public class VppConverter
    {
        /// <summary>
        /// The table is created only when absent, so the script can run on every Convert.
        /// VirtualPath is the clustered primary key, which allows one row per virtual path, and
        /// ConvertedDate is filled by the database at insert time.
        /// </summary>
        private const string LogTableSql = @"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[dbo].[_MigratedVPPFiles]'))
BEGIN
	CREATE TABLE [dbo].[_MigratedVPPFiles] (
		[VirtualPath] [varchar] (450) NOT NULL,
		[ConvertedDate] [datetime] NOT NULL DEFAULT(getdate()),
		[ContentGuid] [uniqueidentifier] NOT NULL,
		[ContentLink] [varchar] (255) NOT NULL,
		CONSTRAINT [PK_MigratedVPPFiles] PRIMARY KEY CLUSTERED
		(
			[VirtualPath]
		) 
	)
END";

        private static ILog _log = LogManager.GetLogger(typeof(VppConverter));
        private ConverterContext _converterContext;
        /// <summary>
        /// These repositories and factories are resolved from the service locator when the instance
        /// is built, and every worker thread shares them.
        /// </summary>
        private IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
        private ContentMediaResolver _contentMediaResolver = ServiceLocator.Current.GetInstance<ContentMediaResolver>();
        private IContentTypeRepository _contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
        private BlobFactory _blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();
        /// <summary>
        /// Set by any handled error and never cleared, so once it is true every later unit of work
        /// on this instance is skipped unless ContinueOnError is set.
        /// </summary>
        private bool _stopProcessing = false; // used when multi threaded processing with non-stop errors
        /// <summary>
        /// Every Parallel.ForEach level uses this value: providers, page folders, subfolders and
        /// files. With 1 all of them run one at a time; with -1 each level runs without a limit.
        /// </summary>
        public int MaxDegreeOfParallelism = 1;

        public VppConverter(ConverterContext converterContext)
        {
            _converterContext = converterContext;
        }

        public void Convert()
        {
            // Must run before the loops below read MaxDegreeOfParallelism.
            HandleMultiThreadRunning();
            // The table has to exist before any converted file is recorded in it.
            EnsureLogTableIsCreated();

            try
            {
                // Assets folders are processed first to make sure all content are created when we process vpp files
                // Each directory converted will be put into the asset folder
                foreach (ContentReference assetFolderReference in GetAssetFolders())
                {
                    // Each root's whole folder subtree is re-saved. A root shared by several sites
                    // is visited once because GetAssetFolders returns a set.
                    RebuildUrlSegment(assetFolderReference);
                }

                // The projection is lazy, so each name is looked up as Parallel.ForEach enumerates
                // it; an unknown name becomes null and is skipped inside the loop body.
                var providers = _converterContext.ProviderNames.Select(name => FindVirtualPathUnifiedProvider(name));

                Parallel.ForEach(providers, new ParallelOptions {MaxDegreeOfParallelism = MaxDegreeOfParallelism},
                     (sourceProvider) =>
                     {
                         this.ExecuteWithHandleException(sourceProvider, delegate
                         {
                             PermanentFileLinkMapper.Instance.ClearResolvers();
                             if (sourceProvider == null)//GetProvider can return null
                             {
                                 return;
                             }
                             HandleInfo(string.Format("Converting VPP: {0}", sourceProvider.ProviderName));
                             ContentFolder converterRoot;
                             // The page-folder provider's top-level directories belong to pages,
                             // so it gets its own path. Every other provider is copied below the
                             // current site's global assets root, optionally inside a folder of
                             // its own.
                             if (sourceProvider != VirtualPathHandler.PageFolderProvider)
                             {
                                 converterRoot = _contentRepository.Get<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot);
                                 if (_converterContext.CreateRootFolderPerVpp)
                                 {
                                     converterRoot = CreateRootFolder(sourceProvider, converterRoot);
                                 }
                                 DirectoryConverter(sourceProvider.GetDirectory(sourceProvider.VirtualPathRoot) as UnifiedDirectory, converterRoot);
                             }
                             else
                             {
                                 HandlePageFolderFiles(sourceProvider); //PageFolder has one different level 
                             }

                             // Register provider to be converted
                             bool? value;
                             // TryGetValue leaves value null when nothing was recorded.
                             // ExecuteWithHandleException records false on any error for this
                             // provider, and this line runs only after the provider's parallel
                             // walk has returned, so true is written only for a provider with no
                             // recorded failure.
                             _converterContext.ConvertedItemInfo.ProviderStatus.TryGetValue(sourceProvider.ProviderName, out value);
                             if (!value.HasValue)//Err for this provider is not registered
                             {
                                 _converterContext.ConvertedItemInfo.ProviderStatus.AddOrUpdate(sourceProvider.ProviderName, true, (s, a) => true);
                             }
                         });
                     });

                // Update soft links after main conversion is done
                new SoftLinkUpdater().UpdateReferencedContent();

                // convert media replaced with content references (AccessedSite.Files.TryGetFile(Identity, out IVirtualFile).Open())
                new FindDdsConverter(_converterContext).Convert();
            }
            catch (Exception e)
            {
                // unhandled exception
                HandleException(e, true);
            }
            finally
            {
                // Runs after any error reached the outer catch. That catch passes continueOnError
                // as true, so Convert does not rethrow, and the done notification is always
                // raised.
                if (_converterContext.StatusEventHandler != null)
                {
                    _converterContext.StatusEventHandler(new StatusEventArgs(State.Info, "Done", _converterContext.ConvertedItemInfo.Copy())
                    { IsDone = true });
                }
            }
        }
        /// <summary>
        /// Enables parallel processing by setting MaxDegreeOfParallelism when running in parallel is allowed
        /// </summary>
        protected virtual void HandleMultiThreadRunning()
        {
            // Parallel runs are allowed only when each provider gets its own root folder or there
            // is a single provider, so providers running at the same time never write into the
            // same destination root.
            if (_converterContext.RunParallel && (_converterContext.CreateRootFolderPerVpp || _converterContext.ProviderNames.Count() == 1))
            {
                // In ParallelOptions, -1 removes the limit on concurrent tasks.
                MaxDegreeOfParallelism = -1;
            }
        }

        /// <summary>
        /// Handle Multithread issue
        /// </summary>
        protected virtual bool StopProcessing()
        {
            // With ContinueOnError set, a recorded error never halts later work; without it,
            // HandleException has also rethrown the error.
            return _stopProcessing && !_converterContext.ContinueOnError;
        }

        private ContentFolder CreateRootFolder(VirtualPathUnifiedProvider sourceProvider, ContentFolder destinationFolder)
        {
            // The provider's root directory is counted here because the recursive walk below only
            // counts its subdirectories.
            Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfDirectory);
            var sourceRoot = sourceProvider.GetDirectory(sourceProvider.VirtualPathRoot) as UnifiedDirectory;
            if (sourceRoot == null)
            {
                throw new EPiServerException(string.Format("No Root folder for {0}", sourceProvider.VirtualPathRoot));
            }

            // A root whose ACL holds exactly one entry, for Everyone, makes the new folder inherit
            // access from its parent instead of copying that entry. Any other ACL is passed
            // through unchanged, and a null ACL leaves the folder's security as created.
            if (sourceRoot.ACL != null && sourceRoot.ACL.Entries.Count() == 1 && sourceRoot.ACL.Entries.Single().Name == EveryoneRole.RoleName)
            {
                var inheritedAcl = sourceRoot.ACL.CreateWritableClone();
                inheritedAcl.IsInherited = true;
                // Guid.Empty tells CreateSubFolder not to set a content owner.
                return CreateSubFolder<ContentFolder>(destinationFolder.ContentLink, sourceRoot.Name, inheritedAcl, Guid.Empty);
            }
            return CreateSubFolder<ContentFolder>(destinationFolder.ContentLink, sourceRoot.Name, sourceRoot.ACL, Guid.Empty);
        }

        private HashSet<ContentReference> GetAssetFolders()
        {
            // A HashSet drops duplicates when several sites, or a site's two roots, point to the
            // same folder.
            var assetFolders = new HashSet<ContentReference>();
            ServiceLocator.Current.GetInstance<SiteDefinitionRepository>().List().ToList().ForEach(s =>
            {
                assetFolders.Add(s.GlobalAssetsRoot);
                assetFolders.Add(s.SiteAssetsRoot);
            });
            return assetFolders;
        }

        /// <summary>
        /// Walks depth-first over content folders only, clearing each folder's route segment and
        /// re-saving it before descending into its children.
        /// </summary>
        private void RebuildUrlSegment(ContentReference contentLink)
        {
            foreach (var contentFolder in _contentRepository.GetChildren<ContentFolder>(contentLink))
            {
                var writableClone = contentFolder.CreateWritableClone();
                writableClone.RouteSegment = null; // wont get something unique (picking first virtual path) route segment for some reason
                // ForceCurrentVersion overwrites the current version instead of creating a new
                // one, SkipValidation bypasses validators, and NoAccess requires no permission
                // from the running user.
                _contentRepository.Save((IContent)writableClone, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation | SaveAction.Publish, AccessLevel.NoAccess);
                RebuildUrlSegment(contentFolder.ContentLink);
            }
        }

        /// <summary>
        /// Each top-level directory is matched to its owning page through its virtual path. A
        /// directory whose owner is not IResourceable, including one with no owner at all, is
        /// skipped without a message.
        /// </summary>
        private void HandlePageFolderFiles(VirtualPathUnifiedProvider sourceProvider) //is special case
        {
            var dir = sourceProvider.GetDirectory(sourceProvider.VirtualPathRoot) as UnifiedDirectory;
            List<UnifiedDirectory> unifiedDirs = dir.GetDirectories().ToList();

            Parallel.ForEach(unifiedDirs, new ParallelOptions() { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                (unifiedDir) =>
                    {
                        // running in different threads then lib is running in, need to handle DDS
                        ExecuteWithHandleException(sourceProvider, delegate
                            {
                                Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfDirectory);
                                var owner = UnifiedDirectory.GetOwnerContentFromVirtualPath(unifiedDir.VirtualPath);
                                IResourceable ownerAsResourceable = owner as IResourceable;
                                if (ownerAsResourceable != null)
                                {
                                    // Content loaded from the repository may be read-only, so a
                                    // writable clone is taken before ContentAssetsID is set.
                                    var readOnly = ownerAsResourceable as IReadOnly;
                                    if (readOnly != null)
                                    {
                                        ownerAsResourceable = readOnly.CreateWritableClone() as IResourceable;
                                    }

                                    // The asset folder is created without an ACL, owned by and named
                                    // after the page's GUID, so pages of the same name get a folder
                                    // each. An owner whose asset folder already exists reuses it by
                                    // its segment.
                                    var assetContentFolder = CreateSubFolder<ContentAssetFolder>(SiteDefinition.Current.ContentAssetsRoot, owner.ContentGuid.ToString(), null, owner.ContentGuid);
                                    // Links the page to its asset folder and publishes the page,
                                    // so the page points to the folder that receives the files
                                    // converted next.
                                    ownerAsResourceable.ContentAssetsID = assetContentFolder.ContentGuid;
                                    _contentRepository.Save(ownerAsResourceable as IContent, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation | SaveAction.Publish, AccessLevel.NoAccess);

                                    // The folder's files and subfolders go into the page's asset
                                    // folder, where HandleACL forces inherited security on every
                                    // folder.
                                    DirectoryConverter(unifiedDir, assetContentFolder);
                                }
                            });
                    });
        }

        /// <summary>
        /// Files of a directory are converted first, and Parallel.ForEach blocks until they finish,
        /// so subfolders are created only afterwards. HandleUnifiedDirectory calls back into this
        /// method, which makes the walk recursive.
        /// </summary>
        protected virtual void DirectoryConverter(UnifiedDirectory sourceDir, ContentFolder destinationFolder)
        {
            HandleInfo(string.Format("Converting files in {0} [{1}]", sourceDir.VirtualPath, destinationFolder.ContentLink));
            HandleUnifiedFiles(sourceDir.GetFiles(), destinationFolder);
            HandleInfo(string.Format("Converting folders in {0} [{1}]", sourceDir.VirtualPath, destinationFolder.ContentLink));
            HandleUnifiedDirectory(sourceDir.GetDirectories(), destinationFolder);
        }

        protected virtual void HandleUnifiedDirectory(UnifiedDirectory[] unifiedDirs, ContentFolder destinationContent)
        {
            Parallel.ForEach(unifiedDirs, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                (unifiedDir) =>
                    {
                        // running in different threads then lib is running in, need to handle DDS
                        ExecuteWithHandleException(unifiedDir.Provider, delegate
                            {
                                Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfDirectory);
                                // CreateSubFolder reuses a folder with the same URL segment, so
                                // running the tool again fills existing folders instead of adding
                                // duplicates.
                                var copyFolder = CreateSubFolder<ContentFolder>(destinationContent.ContentLink, unifiedDir.Name, unifiedDir.ACL, Guid.Empty);
                                // Null means folder creation failed and the error was already
                                // handled, so that whole subtree is skipped.
                                if (copyFolder != null)
                                {
                                    DirectoryConverter(unifiedDir, copyFolder);
                                }
                            });
                    });
        }


        /// <summary>
        /// Wraps every unit of work. The stop flag is checked before each unit starts, and any
        /// exception marks the provider as failed before HandleException decides whether to
        /// rethrow. A rethrow leaves the enclosing Parallel.ForEach as an AggregateException, which
        /// the next level up handles the same way until Convert's outer catch.
        /// </summary>
        private void ExecuteWithHandleException(VirtualPathUnifiedProvider provider, Action action)
        {
            try
            {
                if (StopProcessing())
                {
                    return;
                }
                action();
            }
            catch (Exception e)
            {
                // The provider here is the one owning the directory or file, so the failure is
                // recorded against the correct provider name.
                _converterContext.ConvertedItemInfo.ProviderStatus.AddOrUpdate(provider.ProviderName, false, (s, b) => false);

                HandleException(e);
            }
        }

        /// <summary>
        /// A null ACL leaves the folder's security untouched.
        /// </summary>
        private void HandleACL(AccessControlList accessControlList, ContentFolder destinationContent)
        {
            if (accessControlList != null)
            {
                var cs = destinationContent.GetContentSecurityDescriptor();
                // An inherited source ACL, or any folder that is a content asset, only gets
                // inheritance switched on; every other folder has its entries cleared and replaced
                // by the source entries.
                if (accessControlList.IsInherited || destinationContent is IContentAsset)//cant have acl on content assets
                {
                    ((IEditableSecurityDescriptor)cs).IsInherited = true;
                }
                else
                {
                    ((IEditableSecurityDescriptor)cs).Clear();
                    foreach (var ace in accessControlList)
                    {
                        ((IEditableSecurityDescriptor)destinationContent.GetContentSecurityDescriptor()).AddEntry(ace.Value);
                    }
                }
                // Replace stores the descriptor as the folder's complete access list instead of
                // merging it with what was stored.
                ServiceLocator.Current.GetInstance<IContentSecurityRepository>().Save(destinationContent.ContentLink, destinationContent.GetContentSecurityDescriptor(), SecuritySaveType.Replace);
            }
        }


        /// <summary>
        /// The folder is looked up by the URL segment made from its name. An existing match is
        /// returned as it is, without applying the ACL or owner, so source names that yield the
        /// same segment share one folder. A new folder is published, given its ACL, then reloaded;
        /// on a handled error the method returns null.
        /// </summary>
        protected virtual ContentFolder CreateSubFolder<T>(ContentReference parentReference, string folderName, AccessControlList accessControlList, Guid ownerGuid) where T : ContentFolder
        {
            try
            {
                var segment = UrlSegment.GetUrlFriendlySegment(folderName);
                var folder = _contentRepository.GetBySegment(parentReference, segment, NullLanguageSelector.Instance) as ContentFolder;
    
                if (folder == null)
                {
                    HandleInfo(string.Format("Creating folder {0} in [{1}]", folderName, parentReference.ToString()));
                    folder = _contentRepository.GetDefault<T>(parentReference, NullLanguageSelector.Instance);
                    folder.Name = folderName;
                    // The cast to IContentAsset holds only for folder types that implement it,
                    // which is why an owner is passed only for ContentAssetFolder.
                    if (ownerGuid != Guid.Empty)
                    {
                        ((IContentAsset)folder).ContentOwnerID = ownerGuid;
                    }
                    var copyReference = _contentRepository.Save(folder, SaveAction.Publish | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfContentFolder);
                        
                    // The ACL is applied after the save because security is stored against the new
                    // content link.
                    HandleACL(accessControlList, folder);
                    // Reloads the stored folder so callers get the version that carries the saved
                    // link and security.
                    folder = _contentRepository.Get<ContentFolder>(copyReference);
                }
                return folder;
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            return null;
        }


        protected virtual void HandleUnifiedFiles(UnifiedFile[] files, ContentFolder parent)
        {
            Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                (unifiedFile) =>
                    {
                        // running in different threads then lib is running in, need to handle DDS
                        ExecuteWithHandleException(unifiedFile.Provider, delegate
                            {
                                Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfFile);
                                // The content type is picked per file from its extension.
                                CreateFileContent(unifiedFile, parent, GetFirstMatching(unifiedFile));
                            });
                    });
        }

        /// <summary>
        /// A file whose GUID already belongs to some content is skipped with a warning, which keeps
        /// reruns from duplicating media. Otherwise the item is created, its blob filled, summary
        /// properties copied, the item published, and the path recorded in the log table. Any
        /// failure goes to HandleException.
        /// </summary>
        protected virtual void CreateFileContent(UnifiedFile srcFile, ContentFolder targetDir, Type typeOfFileData)
        {
            try
            {
                Guid fileId = GetFileGuid(srcFile);
                MediaData fileData = null;
                //if we have the original guid of the file it should be unique otherwise nothing happend and
                //we exit
                if (fileId != Guid.Empty)
                {
                    try
                    {
                        // Get throws ContentNotFoundException when nothing has that GUID, and the
                        // catch below treats that as "not yet converted".
                        var existingContent = _contentRepository.Get<IContent>(fileId);
                        if (existingContent != null)
                        {
                            HandleWarning(string.Format("{0} already exists [{1}]", srcFile.VirtualPath, existingContent.ContentLink));
                            return;
                        }
                    }
                    catch (ContentNotFoundException)
                    {
                        // ok
                    }
                 }

                HandleInfo(string.Format("Creating file {0} in [{1}]", srcFile.VirtualPath, targetDir.ContentLink));

                // fileData is still null here; CreateContent builds the new instance and returns
                // it.
                fileData = CreateContent(srcFile, targetDir, typeOfFileData, fileId, fileData);
                Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfFileData);
                // The blob is written before the item is saved so the published item already
                // refers to its binary data.
                HandleBlob(srcFile, fileData);
                Interlocked.Increment(ref _converterContext.ConvertedItemInfo.NumberOfBlobContainer);

                HandleSummary(srcFile, fileData, typeOfFileData);

                _contentRepository.Save(fileData, SaveAction.Publish | SaveAction.SkipValidation, AccessLevel.NoAccess);

                // Logged only after the save, because the row stores the content link and GUID
                // assigned by that save.
                LogMigratedVppFileToDatabase(srcFile, fileData);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Records the converted path. When the insert raises a SqlException, such as a primary key
        /// clash for a path already logged, the row is deleted and inserted again, so the newest
        /// conversion wins.
        /// </summary>
        private static void LogMigratedVppFileToDatabase(UnifiedFile srcFile, MediaData fileData)
        {
            try
            {
                var db = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
                db.Execute(() =>
                {
                    // The content link is stored without its version part, so the row does not
                    // point to a single version.
                    using (var cmd = db.CreateCommand("INSERT INTO [dbo].[_MigratedVPPFiles](VirtualPath, ContentGuid, ContentLink) VALUES (@p0, @p1, @p2)", CommandType.Text, srcFile.VirtualPath, fileData.ContentGuid, fileData.ContentLink.ToReferenceWithoutVersion().ToString()))
                    {
                        cmd.ExecuteNonQuery();
                    }
                });
            }
            catch (System.Data.SqlClient.SqlException)
            {
                // entry already exists - overwrite
                var db = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
                db.Execute(() =>
                {
                    using (var cmd = db.CreateCommand("DELETE FROM [dbo].[_MigratedVPPFiles] WHERE VirtualPath=@p0", CommandType.Text, srcFile.VirtualPath))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = db.CreateCommand("INSERT INTO [dbo].[_MigratedVPPFiles](VirtualPath, ContentGuid, ContentLink) VALUES (@p0, @p1, @p2)", CommandType.Text, srcFile.VirtualPath, fileData.ContentGuid, fileData.ContentLink.ToReferenceWithoutVersion().ToString()))
                    {
                        cmd.ExecuteNonQuery();  
                    }
                });
            }
        }

        /// <summary>
        /// Safe to run on every start because the script checks that the table exists before
        /// creating it.
        /// </summary>
        private static void EnsureLogTableIsCreated()
        {
            var db = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            db.Execute(() =>
            {
                using (var cmd = db.CreateCommand(LogTableSql, CommandType.Text))
                {
                    cmd.ExecuteNonQuery();
                }
            });
        }

        private MediaData CreateContent(UnifiedFile srcFile, ContentFolder targetDir, Type typeOfFileData, Guid fileId, MediaData fileData)
        {
            // Creates an unsaved default instance of the resolved media type under the target
            // folder, by the type's content type ID.
            fileData = _contentRepository.GetDefault<IContent>(targetDir.ContentLink, _contentTypeRepository.Load(typeOfFileData).ID, NullLanguageSelector.Instance) as MediaData;
            fileData.Name = srcFile.Name;

            // The source GUID is reused only when KeepIdentity is set. Otherwise the content gets
            // a new GUID, and the existence check done earlier used the GUID found by its path.
            if (_converterContext.KeepIdentity && fileId != Guid.Empty)
            {
                fileData.ContentGuid = fileId;
            }
            return fileData;
        }

        private void HandleBlob(UnifiedFile srcFile, MediaData fileData)
        {
            // The new blob is placed in the item's own binary container and keeps the source
            // file's extension.
            var blob = _blobFactory.CreateBlob(fileData.BinaryDataContainer, srcFile.Extension);
            fileData.BinaryData = blob;
            using (var readStream = srcFile.Open(FileMode.Open, FileAccess.Read))
            {
                using (var stream = blob.OpenWrite())
                {
                    // Copies the whole source stream into the blob; disposing both streams closes
                    // the source file and finishes the write.
                    StreamConsumer.CopyToEnd(readStream, stream);
                }
            }
        }

        /// <summary>
        /// The GUID is looked up in order: a versioning file's own Guid, then the provider's
        /// resolver, then a walk along the path through the already created content. Without
        /// KeepIdentity no content carries the file's own GUID, so only the walk is taken.
        /// Guid.Empty means none of these found it.
        /// </summary>
        private Guid GetFileGuid(UnifiedFile srcFile)
        {
            if (!_converterContext.KeepIdentity)
            {
                return GetFileGuidByFilePath(srcFile);
            }
            IVersioningFile versionedFile;
            if (srcFile.TryAsVersioningFile(out versionedFile))
            {
                if (versionedFile is VersioningFile)
                {
                    return ((VersioningFile)versionedFile).Guid;
                }
            }
            var resolver = srcFile.Provider as IFileResolver;
            if (resolver != null)
            {
                Guid id;
                // The boolean result of ResolveFile is not checked; the out value is returned as
                // it comes.
                resolver.ResolveFile(srcFile.VirtualPath, out id);
                return id;
            }
            return GetFileGuidByFilePath(srcFile);
        }

        /// <summary>
        /// Maps the path below the provider root onto content by URL segments. With a root of
        /// /Global/ and a file /Global/images/logo.png, the parts are images and logo.png: the walk
        /// looks up the images segment under the global assets root, then the logo.png segment
        /// under that folder. If any step finds nothing the loop stops, result is null, and
        /// Guid.Empty is returned.
        /// </summary>
        private Guid GetFileGuidByFilePath(UnifiedFile srcFile)
        {
            IContent result = null;
            var pathParts = srcFile.VirtualPath.Substring(srcFile.Provider.VirtualPathRoot.Length).Split(new[] { '/' });
            ContentReference root = SiteDefinition.Current.GlobalAssetsRoot;
            int startingIndex = 0;
            // For page files the first path part names the page's folder, so the walk starts at
            // the page's asset folder and startingIndex skips that first part. For example, parts
            // 123 and doc.pdf resolve only doc.pdf inside the asset folder.
            if (srcFile.Provider == VirtualPathHandler.PageFolderProvider)
            {
                var owner = UnifiedDirectory.GetOwnerContentFromVirtualPath(srcFile.VirtualPath);
                if (owner != null)
                {
                    var ownerAsResourceable = owner as IResourceable;
                    if (ownerAsResourceable != null)
                    {
                        var assetContentFolder = _contentRepository.Get<ContentFolder>(ownerAsResourceable.ContentAssetsID, NullLanguageSelector.Instance);
                        if (assetContentFolder != null)
                        {
                            root = assetContentFolder.ContentLink;
                        }
                    }
                }
                startingIndex = 1;
            }
            else if (_converterContext.CreateRootFolderPerVpp)
            {
                // The walk then starts at the provider's own folder, which CreateRootFolder names
                // after the provider's root directory.
                pathParts = new[] { srcFile.Provider.GetDirectory(srcFile.Provider.VirtualPathRoot).Name }.Concat(pathParts).ToArray();
            }
            for (int i = startingIndex; i < pathParts.Length; i++)
            {
                result = _contentRepository.GetBySegment(root, UrlSegment.GetUrlFriendlySegment(pathParts[i]), NullLanguageSelector.Instance);
                if (result == null)
                {
                    break;
                }
                root = result.ContentLink;
            }
            // result is non-null only when every part was found, so the returned GUID is that of
            // the item at the full path.
            if (result != null)
            {
                return result.ContentGuid;
            }
            return Guid.Empty;
        }

        protected virtual void HandleException(Exception e)
        {
            HandleException(e, _converterContext.ContinueOnError);
        }

        protected virtual void HandleException(Exception e, bool continueOnError)
        {
            // Even an error that is continued past sets the flag, but the flag stops work only
            // when ContinueOnError is off.
            _stopProcessing = true;

            if (_log.IsErrorEnabled)
            {
                _log.Error("Unhandled exception", e);
            }
            if (_converterContext.StatusEventHandler != null)
            {
                // Status events come from whichever worker thread hits the error, so the handler
                // can be called from several threads at once.
                _converterContext.StatusEventHandler(new StatusEventArgs(State.Error, e.Message, _converterContext.ConvertedItemInfo.Copy()) 
                { StackTrace = e.StackTrace });
            }
            if (!continueOnError)
            {
                // The error is rethrown only after it has been logged and reported.
                throw e;
            }
        }

        /// <summary>
        /// Like the other Handle methods, this can run on any worker thread, so the status handler
        /// must cope with concurrent calls.
        /// </summary>
        protected virtual void HandleInfo(string message)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(message);
            }
            if (_converterContext.StatusEventHandler != null)
            {
                _converterContext.StatusEventHandler(new StatusEventArgs(State.Info, message, _converterContext.ConvertedItemInfo.Copy()));
            }
        }
        protected virtual void HandleWarning(string message)
        {
            if (_log.IsWarnEnabled)
            {
                _log.Warn(message);
            }
            if (_converterContext.StatusEventHandler != null)
            {
                _converterContext.StatusEventHandler(new StatusEventArgs(State.Warn, message, _converterContext.ConvertedItemInfo.Copy()));
            }
        }

        protected virtual void HandleSummary(UnifiedFile srcFile, MediaData fileData, Type typeOfFileData)
        {
            if (!_converterContext.KeepSummary)
            {
                return;
            }
            // The summary dictionary is copied before it is enumerated. Only public instance
            // properties whose names match a summary key are set, and a value of the wrong type
            // raises an error that goes to HandleException.
            var keys = new Hashtable(srcFile.Summary.Dictionary);
            foreach (DictionaryEntry key in keys)
            {
                // The lookup uses each summary key as an exact, case-sensitive property name on
                // the resolved media type.
                PropertyInfo property = typeOfFileData.GetProperty(key.Key.ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                if (property != null)
                {
                    try
                    {
                        if (property.Name == "Category")
                        {
                            // does not support category, skip
                            continue;
                        }
                        // Runs with the item not yet saved, so copied values are stored by the
                        // publish in CreateFileContent.
                        property.SetValue(fileData, key.Value, null);
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                    }
                }
            }
        }


        /// <summary>
        /// Resolves the media type by extension and falls back to the type registered for the *
        /// wildcard when the file has no extension or no type matches it.
        /// </summary>
        protected virtual Type GetFirstMatching(UnifiedFile unifiedFile)
        {
            Type type = null;
            if (!String.IsNullOrEmpty(unifiedFile.Extension))
            {
                type = _contentMediaResolver.GetFirstMatching(unifiedFile.Extension);
            }
            return type ?? _contentMediaResolver.GetFirstMatching("*");
        }

        /// <summary>
        /// Returns the first non-empty segment of the provider root, so /Global/ gives Global. A
        /// root made only of slashes leaves no segments, and indexing the empty list throws.
        /// </summary>
        protected virtual string GetRootName(VirtualPathUnifiedProvider sourceProvider)
        {
            var segments = new List<string>();
            segments.AddRange(sourceProvider.VirtualPathRoot.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            return segments[0];
        }
        /// <summary>
        /// Scans the registered providers for a unified provider whose name matches without regard
        /// to case, returns the first match, and returns null when none matches.
        /// </summary>
        private VirtualPathUnifiedProvider FindVirtualPathUnifiedProvider(string providerName)
        {
            foreach (var provider in VirtualPathHandler.Instance.VirtualPathProviders.Keys)
            {
                if (provider is VirtualPathUnifiedProvider)
                {
                    if (string.Compare((provider as VirtualPathUnifiedProvider).ProviderName, providerName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return provider as VirtualPathUnifiedProvider;
                    }
                }
            }
            return null;
        }
    }
}
