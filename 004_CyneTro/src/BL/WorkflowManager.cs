/*
 * Keeps a static list of the current user's postbox workflows in step with the server and with the
 * folders under the user's root, and pushes files dropped into those folders through a per-file
 * batch pipeline to upload. GetListOfWorkflowsOfCurrentUser rebuilds the static list from the
 * server, and SyncFolders then deletes folders whose names left the list and creates one for each
 * listed workflow. StartWatchingUserFolders and ReprocessFile read that list, so it must be filled
 * first. Each dropped file gets its own batch directory with verified, uploaded and invalid
 * subfolders, and ProcessFile checks it, copies it to _Originals, uploads it and moves what is
 * left to _Failed. A PostHistory record tracks progress: new drops keep it under the "PostHistory"
 * memory-cache key, while ReprocessFile reads and rewrites records in the binary PostHistory file
 * store to archive or restart unfinished batches.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using CyneTro.Helper;
using CyneTro.MemoryCacheProviders;
using CyneTro.MemoryCacheProviders.Models;
using CyneTro.Messages;
using CyneTro.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTro.BL
{
    /// <summary>
    /// The base type, given this type in the constructor, supplies logger, the WorkflowFilePath and
    /// PostHistoryFilePath store paths, and the CheckInternetConnection, ShowMessage and TrayNotify
    /// helpers called here without qualification.
    /// </summary>
    internal class WorkflowManager : BaseManager
    {
        /// <summary>
        /// Each instance creates its own helper managers in the constructor, so they are not shared
        /// between WorkflowManager instances.
        /// </summary>
        private readonly FolderManager folderManager;
        private readonly LoginManager loginManager;
        private readonly UploadManager uploadManager;

        /// <summary>
        /// Static, so every WorkflowManager instance sees the same list.
        /// GetListOfWorkflowsOfCurrentUser clears and refills this same collection object in place,
        /// so anything bound to the returned ObservableCollection receives the change notifications
        /// rather than a new instance.
        /// </summary>
        private static readonly ObservableCollection<WorkflowGridDataModel> workflowList = new ObservableCollection<WorkflowGridDataModel>();

        public WorkflowManager() : base(typeof(WorkflowManager))
        {
            folderManager = new FolderManager();
            loginManager = new LoginManager();
            uploadManager = new UploadManager();
        }

        public LoginManager LoginManager => loginManager;

        /// <summary>
        /// Reads the profile from the memory cache on every access and only logs a warning when it
        /// is missing. Callers that go on to read Email, Id or AccessToken then throw
        /// NullReferenceException when no user is cached.
        /// </summary>
        public UserProfile CurrentUser
        {
            get
            {
                var user = MemoryCacheProvider.Get<UserProfile>("User");
                if (user == null)
                {
                    logger.Warn("Current user is null when trying to get current user from cache!!!.");
                }

                return user;
            }
        }

        /// <summary>
        /// Ids are the positions 1..n assigned on the last refresh, so an id identifies a workflow
        /// only until the list is rebuilt. Returns null when no entry has it.
        /// </summary>
        public WorkflowGridDataModel GetWorkflowModelById(int id)
        {
            return workflowList.FirstOrDefault(wf => wf.Id == id);
        }

        /// <summary>
        /// Takes a snapshot of the current list plus the user's existing root subfolders before
        /// refreshing, so that SyncFolders can remove folders that no longer match a postbox.
        /// </summary>
        public ObservableCollection<WorkflowGridDataModel> GetListOfWorkflowsOfCurrentUser()
        {
            var currentFolderList = new List<WorkflowGridDataModel>();
            currentFolderList.AddRange(workflowList);
            var rootFloderPath = PathHelper.GetRootFloderPath(CurrentUser.Email);
            // Keeps folder names that do not start with an underscore, plus _Successful. For
            // example, folders A, _Failed and _Successful give A and _Successful. _Failed and
            // _Originals never enter the snapshot and so are never deleted by SyncFolders, while
            // _Successful is deleted unless a postbox has that name.
            var folderlist = Directory.GetDirectories(rootFloderPath).Select(Path.GetFileName).Where(x => !x.StartsWith("_") || x == "_Successful");
            currentFolderList.AddRange(folderlist.Select(x => new WorkflowGridDataModel() { Name = x }));

            // Cleared only after the snapshot is taken. Until the loop below ends, other readers
            // of the static list see it empty or partly filled.
            workflowList.Clear();

            // Fetches the postboxes with the current token. The filter keeps those whose split
            // type value is no greater than Keyword's, so enum members declared after Keyword are
            // not listed.
            var apiResult = APICaller.Call<List<PostboxModel>>("v2/Send/Postboxes", "GET", Identity.Token, null, true);
            apiResult.Data = apiResult.Data.Where(x => x.SplitType <= ElnoLix.Utilities.Enums.SplitTypes.Keyword).ToList();
            // Numbering restarts at 1 on each call and follows the server's order, so the same
            // postbox can get a different Id after a refresh.
            int id = 1;
            foreach (var pb in apiResult.Data)
            {
                // ServerData keeps the whole postbox, whose SplitType ProcessFile later reads to
                // pick the size limit. Tag carries the postbox PBID, and PostboxId is what uploads
                // and ReprocessFile match on.
                workflowList.Add(
                    new WorkflowGridDataModel()
                    {
                        Id = id++,
                        PostboxId = pb.Id,
                        Name = pb.Name,
                        Split = FormatSplitText(pb.Page, pb.SplitType),
                        Printed = FormtPrintText((int)pb.SideType, (int)pb.ColorType),
                        Delivery = FormatDeliveryTypeText(pb.DeliveryType),
                        FolderPath = PathHelper.GetFloderPath(Identity.CurrentUserEmail, pb.Name),
                        IsValid = true,
                        Tag = pb.PBID,
                        UserEmail = Identity.CurrentUserEmail,
                        ServerData = pb
                    });
            }
            // Must run after the list is rebuilt, because SyncFolders compares the snapshot with
            // the new names.
            SyncFolders(currentFolderList);
            return workflowList;
        }

        /// <summary>
        /// Deletes the folder and desktop shortcut for each snapshot name that is absent from the
        /// new list, then creates a folder for every listed workflow, then asks folderManager to
        /// clear old originals. Matching is by Name only, so a renamed postbox has its old-name
        /// folder deleted and a new one created. Errors from folderManager go into error and are
        /// not acted on.
        /// </summary>
        protected void SyncFolders(List<WorkflowGridDataModel> oldFolders)
        {
            var removedFolders = oldFolders.Where(x => workflowList.Any(w => w.Name == x.Name) == false);
            string error;
            foreach (var folder in removedFolders)
            {
                var path = PathHelper.GetFloderPath(CurrentUser.Email, folder.Name);
                folderManager.DeleteFolder(path, out error);
                DeleteShortcut(folder.Name, Identity.CurrentUserEmail);
            }
            // CreateFolder is called for folders that already exist too, and its result is not
            // checked here.
            foreach (var folder in workflowList)
            {
                var path = PathHelper.GetFloderPath(CurrentUser.Email, folder.Name);
                folderManager.CreateFolder(path, out error);
            }
            folderManager.RemoveOldOriginalFiles(CurrentUser.Email);
        }

        /// <summary>
        /// Loads every stored workflow synchronously via .Result. Returns false when the current
        /// user already has one with exactly this name; == on strings is ordinal and
        /// case-sensitive, so "Invoices" and "invoices" do not clash.
        /// </summary>
        public bool IsUnique(string name)
        {
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            var workflows = fileCacheProvider.GetAllAsync().Result;
            if (workflows.Any(x => x.UserProfileId == CurrentUser.Id && x.Name == name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same test as IsUnique but ignores the record with the given id. A workflow keeping its
        /// own name on edit is therefore not a conflict, while taking another record's name is.
        /// </summary>
        public bool IsNoConflict(int id, string name)
        {
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            var workflows = fileCacheProvider.GetAllAsync().Result;
            if (workflows.Any(x => x.UserProfileId == CurrentUser.Id && x.Name == name && x.Id != id))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// async void returns to the caller at the first await, so the caller cannot wait for the
        /// write or observe its failure. When documentRecipientTypeId is the Number split type,
        /// splitCount must have a value, because .Value is read in that case.
        /// </summary>
        public async void Save(string name, int? splitCount, int documentSideTypeId, int documentRecipientTypeId, int deliveryTypeId, int printTypeId, string folderPath, Guid userProfileId, string tag = "")
        {
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            await fileCacheProvider.AddAsync(new Workflow()
            {
                Name = name,
                SplitPageCount = (documentRecipientTypeId != (int)CyneTro.Enums.SplitTypes.Number) ? // page count is only kept when splitting by number
                                        (int?)null : splitCount.Value,
                DocumentSideTypeId = documentSideTypeId,
                DocumentRecipientTypeId = documentRecipientTypeId,
                DeliveryTypeId = deliveryTypeId,
                PrintTypeId = printTypeId,
                FolderPath = folderPath,
                IsValid = true,
                CreatedDate = DateTime.UtcNow,
                UpdatedDate = DateTime.UtcNow,
                UserProfileId = userProfileId,
                Tag = tag
            });
        }

        /// <summary>
        /// Single throws InvalidOperationException when the current user has no workflow with this
        /// name or has more than one.
        /// </summary>
        public Workflow GetItem(string name)
        {
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            var workflows = fileCacheProvider.GetAllAsync().Result;

            return workflows.Single(x => x.UserProfileId == CurrentUser.Id && x.Name == name);
        }

        /// <summary>
        /// Unlike Save, splitCount is stored as given, whatever the split type. The record to
        /// replace is chosen by Id alone. Being async void, the caller cannot await the update.
        /// </summary>
        public async void Edit(int id, string name, int? splitCount, int documentSideTypeId, int documentRecipientTypeId, int deliveryTypeId, int printTypeId, string folderPath, Guid userProfileId, string tag = "")
        {
            var updatedWorkflow = new Workflow()
            {
                Id = id,
                Name = name,
                SplitPageCount = splitCount,
                DocumentSideTypeId = documentSideTypeId,
                DocumentRecipientTypeId = documentRecipientTypeId,
                DeliveryTypeId = deliveryTypeId,
                PrintTypeId = printTypeId,
                FolderPath = folderPath,
                UserProfileId = userProfileId,
                Tag = tag
            };
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            await fileCacheProvider.UpdateAsync(x => x.Id == updatedWorkflow.Id, updatedWorkflow);
        }

        /// <summary>
        /// Blocks on .Result for the lookup before the first await. Single throws when the user has
        /// no workflow with this folder name or has several. The delete then targets that record's
        /// Id.
        /// </summary>
        public async void Delete(Guid userProfileId, string foldername)
        {
            var fileCacheProvider = new BinaryFileProvider<Workflow>(WorkflowFilePath);
            var workflows = fileCacheProvider.GetAllAsync().Result;

            var item = workflows.Single(x => x.UserProfileId == userProfileId && x.Name == foldername);

            await fileCacheProvider.DeleteAsync(x => x.Id == item.Id);
        }

        public void UpdateConfSeeting()
        {
            loginManager.UpdateSystemConfiguration(CurrentUser.AccessToken);
        }

        /// <summary>
        /// Copies the six print and postage permission flags from the cached profile. Each flag is
        /// read from CurrentUser anew, so it throws when no user is cached.
        /// </summary>
        public PermissionModel GetUserPremission()
        {
            return new PermissionModel()
            {
                CanPrintMono = CurrentUser.CanPrintMono,
                CanPrintColour = CurrentUser.CanPrintColour,
                CanPrintFirstClass = CurrentUser.CanPrintFirstClass,
                CanPrintSecondClass = CurrentUser.CanPrintSecondClass,
                CanPrintEcoClass = CurrentUser.CanPrintEcoClass,
                CanPrintPriorityClass = CurrentUser.CanPrintPriorityClass
            };
        }

        /// <summary>
        /// Exposes only the two sheet limits from the cached Configuration. When the cache has no
        /// entry, config is null and reading the limits throws.
        /// </summary>
        public CyneTro.Models.ConfigurationModel GetConfigSettings()
        {
            var config = MemoryCacheProvider.Get<Configuration>("Configuration");

            return new CyneTro.Models.ConfigurationModel()
            {
                MaxNumberOfSheetDuplex = config.MaxNumberOfSheetDuplex,
                MaxNumberOfSheetSimplex = config.MaxNumberOfSheetSimplex
            };
        }

        /// <summary>
        /// The shortcut file is "&lt;name&gt; &lt;email&gt;.lnk" on the desktop, with a single
        /// space between the two parts. Nothing happens when that file does not exist.
        /// </summary>
        public void DeleteShortcut(string name, string email)
        {
            var postboxName = string.Format("{0} {1}", name, email);
            var linkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), string.Format("{0}.lnk", postboxName));
            if (File.Exists(linkPath))
            {
                File.Delete(linkPath);
            }
        }

        /// <summary>
        /// Returns early when not signed in or when no configuration is cached. Otherwise it
        /// refreshes the configuration first so DeleteAfterXday is current, then deletes each file
        /// directly in the user's _Failed folder whose age is at least that many days. With
        /// DeleteAfterXday 30, a file aged 30.2 days is deleted and one aged 29.9 days is kept.
        /// Directory.GetFiles throws if _Failed does not exist.
        /// </summary>
        public void DeleteOldFiles()
        {
            if (Identity.IsAuthenticated == false) { return; }

            loginManager.UpdateSystemConfiguration(CurrentUser.AccessToken);
            string error;
            var configuration = MemoryCacheProvider.Get<Configuration>("Configuration");
            if (configuration == null) { return; }
            var failedDirectory = PathHelper.GetFloderPath(Identity.CurrentUserEmail, "_Failed");
            var files = Directory.GetFiles(failedDirectory);
            foreach (var file in files)
            {
                var createdTime = File.GetCreationTime(file);
                if ((DateTime.UtcNow - createdTime).TotalDays >= configuration.DeleteAfterXday)
                {
                    folderManager.DeleteFile(file, out error);
                }
            }
        }

        /// <summary>
        /// Scans each workflow folder once per call; it does not watch the file system. It does
        /// nothing when not signed in, while Setting.IsAppProccessingleftFile is set, or before the
        /// workflow list has been filled.
        /// </summary>
        public void StartWatchingUserFolders()
        {
            if (Identity.IsAuthenticated == false) { return; }
            if (Setting.IsAppProccessingleftFile) { return; }

            // Local alias for the static list. If another thread refreshes the list during this
            // loop, enumeration throws InvalidOperationException, and Directory.GetFiles throws
            // for a workflow folder that does not exist.
            var workflowList = WorkflowManager.workflowList;
            if (workflowList.Any() == false) { return; }
            foreach (var workflow in workflowList)
            {
                var droppedFilePath = Directory.GetFiles(workflow.FolderPath);
                if (droppedFilePath.Any())
                {
                    // Connectivity and account checks run once for each folder that has files. On
                    // failure, every file in that folder moves to _Failed with a timestamp suffix,
                    // a message is shown, and the whole scan stops, leaving later folders for
                    // another call.
                    if (uploadManager.CheckInternetConnection() == false)
                    {
                        MoveAllfilesTo(workflow.FolderPath, Path.Combine(PathHelper.GetRootFloderPath(CurrentUser.Email), "_Failed"), out string _);
                        ShowMessage("There is no internet connection"); //No internet connection
                        return;
                    }

                    if (loginManager.UpdateUserPermission(Identity.Token) == false)
                    {
                        MoveAllfilesTo(workflow.FolderPath, Path.Combine(PathHelper.GetRootFloderPath(CurrentUser.Email), "_Failed"), out string _);
                        ShowMessage("It seems that your account has been made inactive. If this is unexpected, please contact your Elnolix Superuser or Account Administrator."); //User account not valid
                        return;
                    }

                    foreach (var path in droppedFilePath)
                    {
                        // A fresh Guid gives each file its own batch. UnderProcessBatchId marks
                        // that batch so GetAllIntrruptedProcessForCurrrentUser leaves it out while
                        // it runs.
                        var info = PathHelper.GetDocumentInfo(path, workflow, Guid.NewGuid());
                        Setting.UnderProcessBatchId = info.BatchId;
                        var ph = new PostHistory
                        {
                            BatchId = info.BatchId,
                            WorkflowId = info.Workflow.Id,
                            OriginalFileName = info.OrifinalFileNameWithExtension,
                            FailedCount = 0,
                            TotalItems = 0,
                            IsUploadStarted = false,
                            IsProcessCompeleted = false,
                            UploadedCount = 0,
                            StartDate = DateTime.UtcNow,
                            EndDate = DateTime.UtcNow
                        };
                        // Stored only under a single memory-cache key, so each new file's record
                        // replaces the previous one.
                        MemoryCacheProvider.Set("PostHistory", ph);

                        // The || chain stops at the first failing step, so later folders are not
                        // created, and the file stays in the workflow folder unless the final move
                        // succeeded. Folders already created are left in place, the record is
                        // marked complete, and the loop moves to the next file.
                        if (folderManager.CreateFolder(info.BatchDirectory, out string error) == false || // create batch folder
                            folderManager.CreateFolder(info.VarifiedSizeDirectory, out error) == false || // create Verifaied folder
                            folderManager.CreateFolder(info.UploadedDirectory, out error) == false || // create Uploaded folder
                            folderManager.CreateFolder(info.InvalidDirectory, out error) == false || // create Invalid folder
                            folderManager.MoveFile(path, Path.Combine(info.BatchDirectory, info.OrifinalFileNameWithExtension), out error) == false) // move file to Pending
                        {
                            ph.EndDate = DateTime.UtcNow;
                            ph.IsProcessCompeleted = true;
                            MemoryCacheProvider.Set("PostHistory", ph);
                            continue;
                        }
                        // ProcessFile runs synchronously, upload included, so the dropped files
                        // are handled strictly one after another.
                        ProcessFile(info, ph);

                        Setting.UnderProcessBatchId = null;
                    }
                }
            }
        }

        /// <summary>
        /// Recovers stored PostHistory records that never completed. It first archives the
        /// originals of batches whose upload had started, so they are not resent, then restarts
        /// batches whose upload had not started. It stops early when not signed in, offline, or
        /// while Setting.IsAppProccessingDroppedFile is set. Being async void, callers cannot await
        /// it.
        /// </summary>
        public async void ReprocessFile()
        {
            if (Identity.IsAuthenticated == false) { return; }

            if (CheckInternetConnection() == false)
            {
                return;
            }

            if (Setting.IsAppProccessingDroppedFile) { return; }

            //
            // Move originals of interrupted uploads and clean their batch directories
            //
            var uploadFaileds = GetAllIntrruptedProcessForCurrrentUser(true);
            if (uploadFaileds.Any())
            {
                foreach (var uploadFailed in uploadFaileds)
                {
                    // Upload had begun for this batch, so the original goes to _Originals instead
                    // of being uploaded again, and the record is closed.
                    var failedBatchDirectory = PathHelper.GetFloderPath("_Processing", uploadFailed.BatchId.ToString());
                    var orifinalFilePath = Path.Combine(failedBatchDirectory, uploadFailed.OriginalFileName);

                    await MoveOriginalAndRemoveBatchDirectory(uploadFailed, orifinalFilePath, failedBatchDirectory);
                }
            }

            //
            // Reprocess leftovers whose upload was not even started
            //
            var uploadNotStarteds = GetAllIntrruptedProcessForCurrrentUser(false);

            if (uploadNotStarteds.Any())
            {
                var configuration = MemoryCacheProvider.Get<Configuration>("Configuration");
                foreach (var uploadNotStarted in uploadNotStarteds)
                {
                    var uploadNotStartedBatchDirectory = PathHelper.GetFloderPath("_Processing", uploadNotStarted.BatchId.ToString());
                    var originalLeftFilePath = Path.Combine(uploadNotStartedBatchDirectory, uploadNotStarted.OriginalFileName);

                    // The workflow is looked up by the postbox of the one stored with the record,
                    // since positional ids change when the list does. If that postbox is no longer
                    // listed, the leftover is archived instead of uploaded.
                    uploadNotStarted.Workflow = workflowList.FirstOrDefault(wf => wf.PostboxId == uploadNotStarted.Workflow?.PostboxId);
                    if (uploadNotStarted.Workflow == null)
                    {
                        await MoveOriginalAndRemoveBatchDirectory(uploadNotStarted, originalLeftFilePath, uploadNotStartedBatchDirectory);
                    }
                    else
                    {
                        if (File.Exists(originalLeftFilePath))
                        {
                            // The leftover gets a new batch id. The old record is deleted from the
                            // file store and a new one added, so the old id no longer shows up as
                            // incomplete on the next run.
                            var info = PathHelper.GetDocumentInfo(originalLeftFilePath, uploadNotStarted.Workflow, Guid.NewGuid());
                            Setting.UnderProcessLeftBatchId = info.BatchId;
                            // Workflow is set here, so ProcessFile keeps this postbox-matched
                            // entry instead of looking one up by positional id. IsUploadStarted is
                            // left at its default of false.
                            var ph = new PostHistory
                            {
                                BatchId = info.BatchId,
                                WorkflowId = info.Workflow.Id,
                                Workflow = info.Workflow,
                                OriginalFileName = info.OrifinalFileNameWithExtension,
                                FailedCount = 0,
                                TotalItems = 0,
                                IsProcessCompeleted = false,
                                UploadedCount = 0,
                                StartDate = DateTime.UtcNow,
                                EndDate = DateTime.UtcNow
                            };

                            var fileCacheProvider = new BinaryFileProvider<PostHistory>(PostHistoryFilePath);
                            await fileCacheProvider.DeleteAsync(x => x.Id == uploadNotStarted.Id);
                            await fileCacheProvider.AddAsync(ph);

                            // Same folder and move chain as for a new drop. On failure, the new
                            // record is marked complete in the file store and the leftover is
                            // skipped.
                            if (folderManager.CreateFolder(info.BatchDirectory, out string error) == false || // create batch folder
                                folderManager.CreateFolder(info.VarifiedSizeDirectory, out error) == false || // create Verifaied folder
                                folderManager.CreateFolder(info.UploadedDirectory, out error) == false || // create Uploaded folder
                                folderManager.CreateFolder(info.InvalidDirectory, out error) == false || // create Invalid folder
                                folderManager.MoveFile(originalLeftFilePath, Path.Combine(info.BatchDirectory, info.OrifinalFileNameWithExtension), out error) == false) // move file to Pending
                            {
                                ph.EndDate = DateTime.UtcNow;
                                ph.IsProcessCompeleted = true;
                                await fileCacheProvider.UpdateAsync(x => x.Id == ph.Id, ph);
                                continue;
                            }

                            // Once the file is in its new batch, the old batch directory is
                            // deleted together with anything else it still held.
                            folderManager.DeleteUnEmptyDirectory(uploadNotStartedBatchDirectory, out error);


                            ProcessFile(info, ph);

                            Setting.UnderProcessLeftBatchId = null;
                        }
                        else
                        {
                            // The record names a file that no longer exists, so the stray batch
                            // directory is removed and the record is closed without uploading
                            // anything.
                            if (Directory.Exists(uploadNotStartedBatchDirectory))
                            {
                                folderManager.DeleteUnEmptyDirectory(uploadNotStartedBatchDirectory, out string error);
                            }
                            uploadNotStarted.IsProcessCompeleted = true;
                            var fileCacheProviderDelete = new BinaryFileProvider<PostHistory>(PostHistoryFilePath);
                            await fileCacheProviderDelete.UpdateAsync(x => x.Id == uploadNotStarted.Id, uploadNotStarted);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns stored records that are incomplete and whose IsUploadStarted equals the
        /// argument, leaving out the batch in Setting.UnderProcessBatchId. For the records
        /// (complete, started), (incomplete, started) and (incomplete, not started), true returns
        /// the second and false the third. Blocks on .Result.
        /// </summary>
        private List<PostHistory> GetAllIntrruptedProcessForCurrrentUser(bool isUploadStarted)
        {
            var fileCacheProvider = new BinaryFileProvider<PostHistory>(PostHistoryFilePath);
            return fileCacheProvider.GetAllAsync().Result
                        .Where(f =>
                        {
                            if (f.IsProcessCompeleted == false)
                            {
                                if (f.BatchId != Setting.UnderProcessBatchId)
                                {
                                    return (f.IsUploadStarted == isUploadStarted);
                                }
                            }
                            return false;
                        }).ToList();
        }

        /// <summary>
        /// Moves the original, if present, into _Originals under a timestamped name, deletes the
        /// batch directory if present, then marks the record complete in the file store. Returns
        /// the text of the last folderManager error; both callers discard it.
        /// </summary>
        private async Task<string> MoveOriginalAndRemoveBatchDirectory(PostHistory uploadNotStarted, string originalLeftFilePath, string uploadNotStartedBatchDirectory)
        {
            var error = string.Empty;
            //
            // Remove left leftBatch Directories and Move original leftBatch to Original folder
            //
            if (File.Exists(originalLeftFilePath))
            {
                var destinationPath = Path.Combine(PathHelper.GetRootFloderPath(CurrentUser.Email), "_Originals");
                // The time parts are not zero-padded; hour 9, minute 5 and second 3 add "953"
                // after the year, month and day.
                var identifyPostfix = string.Format("{0}{1}{2}{3}{4}{5}", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second);
                var destinationFile = Path.Combine(destinationPath, string.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(uploadNotStarted.OriginalFileName), identifyPostfix, Path.GetExtension(uploadNotStarted.OriginalFileName)));

                folderManager.MoveFile(originalLeftFilePath, destinationFile, out error);
            }

            if (Directory.Exists(uploadNotStartedBatchDirectory))
            {
                folderManager.DeleteUnEmptyDirectory(uploadNotStartedBatchDirectory, out error);
            }
            uploadNotStarted.IsProcessCompeleted = true;
            var fileCacheProviderDelete = new BinaryFileProvider<PostHistory>(PostHistoryFilePath);
            await fileCacheProviderDelete.UpdateAsync(x => x.Id == uploadNotStarted.Id, uploadNotStarted);
            return error;
        }

        /// <summary>
        /// Runs one batched file through the type and size checks, a copy to _Originals, an upload
        /// with one token-refresh retry, and the final moves to _Failed. It then deletes the batch
        /// directory and shows a tray notice. If the connection is down after the checks, a valid
        /// file goes back to the batch directory and the method returns without marking the record
        /// complete.
        /// </summary>
        private void ProcessFile(DocumentInfoModel info, PostHistory ph)
        {
            // Set to 1 now and recomputed from the upload counts later. For a single file it ends
            // as 1 for a valid document and 0 for an invalid one, because no upload is attempted.
            ph.TotalItems = 1;

            var list = new List<ProcessingDoc>();
            string error = string.Empty;
            string verifiedFilePath = string.Empty;
            bool isValidDocument = true;
            string serverUploadMessage = string.Empty;

            var documentPath = Path.Combine(info.BatchDirectory, info.OrifinalFileNameWithExtension);
            ProcessingDoc processingFile = new ProcessingDoc
            {
                FileName = info.OrifinalFileNameWithExtension,
                IsValid = true,
                FilePath = documentPath,
                OriginalFileName = info.OrifinalFileNameWithExtension
            };

            // Both checks run even after the first one fails, and a size failure then overwrites
            // AppErrorType and Error. CopyToInvalid copies, so the document stays in the batch
            // directory until that directory is deleted at the end.
            if (IsDocumentAccepted(info.Extension) == false)
            {
                processingFile.AppErrorType = ElnoLix.Utilities.Enums.ReasonTypes.NotAcceptedDocumentType;
                processingFile.Error = Errors.InvalidFileFormat;
                processingFile.IsValid = false;
                processingFile.FilePath = CopyToInvalid(info, documentPath);
                list.Add(processingFile);

                isValidDocument = false;
            }

            // The limit follows the postbox split type: under 100 MiB with NoSplit, and under 500
            // MiB for every other type.
            if (IsValidDocumentSize(info.Workflow.ServerData.SplitType, documentPath, out error) == false)
            {
                processingFile.AppErrorType = ElnoLix.Utilities.Enums.ReasonTypes.NotAcceptedDocumentSize;
                processingFile.Error = error;
                processingFile.IsValid = false;
                processingFile.FilePath = CopyToInvalid(info, documentPath);
                list.Add(processingFile);

                isValidDocument = false;
            }

            // Only a valid document moves to the verified directory. Otherwise verifiedFilePath stays
            // empty, and the upload block below is skipped.
            if (isValidDocument)
            {
                verifiedFilePath = Path.Combine(info.VarifiedSizeDirectory, info.OrifinalFileNameWithExtension);
                folderManager.MoveFile(documentPath, verifiedFilePath, out error);
            }
            // Checked after the move to verified, so when offline a valid file is put back in the
            // batch directory where a later retry finds it.
            if (CheckInternetConnection() == false)
            {
                if (isValidDocument)
                {
                    folderManager.MoveFile(verifiedFilePath, documentPath, out error);
                }
                return;
            }
            // From here the record counts as upload-started, which is the state in which
            // ReprocessFile archives a file instead of sending it again.
            ph.IsUploadStarted = true;
            MemoryCacheProvider.Set("PostHistory", ph);
            int uploaded = 0;
            int failedCount = 0;

            // Records from a new drop carry only WorkflowId, resolved here against the current
            // positional ids. Records from ReprocessFile arrive with Workflow already set.
            if (ph.Workflow == null)
            {
                ph.Workflow = GetWorkflowModelById(ph.WorkflowId);
            }
            // The copy to _Originals is made before the upload, whatever the upload outcome, using
            // the same unpadded timestamp suffix.
            var folderPath = Path.Combine(PathHelper.GetRootFloderPath(info.Email), "_Originals");
            var identifyPostfix = string.Format("{0}{1}{2}{3}{4}{5}", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second);
            string destinationFile = Path.Combine(folderPath, string.Format("{0}-{1}{2}", info.OrifinalFileName, identifyPostfix, info.Extension));

            folderManager.CopyFile(verifiedFilePath, destinationFile, out error);

            if (string.IsNullOrEmpty(verifiedFilePath) == false)
            {
                var isUploaded = uploadManager.UploadFile(verifiedFilePath, CurrentUser.AccessToken, ph.Workflow.PostboxId, out serverUploadMessage);
                // Only the exact server message "Unauthorized." triggers a single retry, with a
                // token from TokenManager that may have been refreshed. The async call is blocked
                // on, so this thread waits for it.
                if (isUploaded == false && serverUploadMessage == "Unauthorized.")
                {
                    var accessToken = TokenManager.GetAccessTokenIfExpired(CurrentUser.AccessToken, LoginManager.IsMicrosoftLogin).ConfigureAwait(false).GetAwaiter().GetResult(); // we might start refreshing token if it is expired.
                    isUploaded = uploadManager.UploadFile(verifiedFilePath, accessToken, ph.Workflow.PostboxId, out serverUploadMessage);
                }

                // A successful upload moves the file to the uploaded directory. A failed one
                // leaves it in verified, where the move below sends it to Invalid and then on to
                // _Failed.
                if (isUploaded)
                {
                    var uploadedFilePath = Path.Combine(info.UploadedDirectory, Path.GetFileName(verifiedFilePath));
                    folderManager.MoveFile(verifiedFilePath, uploadedFilePath, out error);
                    uploaded++;
                }
                else
                {
                    failedCount++;
                }
            }

            if (failedCount != 0)
            {
                MoveAllfilesTo(info.VarifiedSizeDirectory, info.InvalidDirectory, out error); //Move all rest files from Varified to Invalid
            }

            // For one file, the uploaded/failed counts are 1/0, 0/1, or 0/0 for an invalid
            // document.
            ph.TotalItems = uploaded + failedCount;
            ph.UploadedCount = uploaded;
            ph.FailedCount = failedCount;

            var failedFolder = Path.Combine(PathHelper.GetRootFloderPath(info.Email), "_Failed");
            // Runs on every path that reaches here, so invalid copies and failed uploads end up in
            // _Failed with timestamp suffixes. A failed move stops at that file.
            MoveAllfilesTo(info.InvalidDirectory, failedFolder, out error); //Move all rest files from Invalid to Failed

            // Deleting the batch directory also removes the document left there by CopyToInvalid,
            // and anything not moved out earlier.
            folderManager.DeleteUnEmptyDirectory(info.BatchDirectory, out error); //Clean all Temp directories

            ph.IsProcessCompeleted = true;
            ph.EndDate = DateTime.UtcNow;
            MemoryCacheProvider.Set("PostHistory", ph);

            // TotalItems 1 means an upload was attempted, so either success or the server's
            // message is reported. TotalItems 0 skips the next three branches because
            // isValidDocument is false, and ends with the invalid-document message. The
            // count-based messages apply only when TotalItems is above 1.
            if (ph.TotalItems == 1)
            {
                if (ph.UploadedCount == 1)
                {
                    TrayNotify("Success", $"The file {ph.OriginalFileName} has been uploaded successfully.", 5);
                    logger.Info($"The file {ph.OriginalFileName} has been uploaded successfully.");
                    return;
                }

                // serverUploadMessage is appended directly after "failed." with no separator added
                // here.
                var errorMessage = $"The file {ph.OriginalFileName} has failed.{serverUploadMessage}";
                TrayNotify("File upload failure", errorMessage, 5);
                logger.Warn(errorMessage);
                return;
            }

            if ((ph.TotalItems == ph.UploadedCount) && isValidDocument)
            {
                TrayNotify("Success",
                   $"{ph.OriginalFileName}: {ph.UploadedCount}/{ph.TotalItems} successful", 5);
                logger.Info($"{ph.OriginalFileName}: {ph.UploadedCount}/{ph.TotalItems} successful");
                return;
            }

            if ((ph.TotalItems == ph.FailedCount) && isValidDocument)
            {
                TrayNotify("File upload failure",
                   $"The file {ph.OriginalFileName} has failed.", 5);
                logger.Warn($"The file {ph.OriginalFileName} has failed.");
                return;
            }

            if (isValidDocument)
            {
                TrayNotify("Success",
                   $"{ph.OriginalFileName}: {ph.UploadedCount}/{ph.TotalItems} successful, {ph.FailedCount}/{ph.TotalItems} failed", 5);
                logger.Info($"{ph.OriginalFileName}: {ph.UploadedCount}/{ph.TotalItems} successful, {ph.FailedCount}/{ph.TotalItems} failed");
                return;
            }

            // processingFile.Error holds the message of the last failed check, for example "
            // Error: file over 100MB.", whose leading space separates it from "failed.".
            string invalidMessage = $"The file {ph.OriginalFileName} has failed.{processingFile.Error}";
            TrayNotify("File upload failure", invalidMessage, 5);
            logger.Warn(invalidMessage);
        }

        /// <summary>
        /// Deletes every file directly in the folder, not in subfolders. It returns true even if a
        /// delete fails, and error keeps only the last delete's message.
        /// </summary>
        private bool EmptyFactory(string factoryFolder, out string error)
        {
            error = string.Empty;
            var files = Directory.GetFiles(factoryFolder);
            foreach (var file in files)
            {
                folderManager.DeleteFile(file, out error);
            }
            return true;
        }

        /// <summary>
        /// Moves rather than copies, and returns the destination path whether or not the move
        /// worked.
        /// </summary>
        private string MoveToInvalid(DocumentInfoModel info, string filePath)
        {
            var destinationPath = Path.Combine(info.InvalidDirectory, Path.GetFileName(filePath));
            folderManager.MoveFile(filePath, destinationPath, out string error);
            return destinationPath;
        }

        /// <summary>
        /// Returns the destination path even if the copy failed, so the caller's FilePath can name
        /// a file that does not exist.
        /// </summary>
        private string CopyToInvalid(DocumentInfoModel info, string filePath)
        {
            var destinationPath = Path.Combine(info.InvalidDirectory, Path.GetFileName(filePath));
            folderManager.CopyFile(filePath, destinationPath, out string error);
            return destinationPath;
        }

        /// <summary>
        /// All files moved in one call share a single timestamp suffix taken at the start, so
        /// report.pdf becomes report-&lt;stamp&gt;.pdf. Only files directly in sourceDirectory are
        /// moved. The method returns false at the first failed move and leaves the remaining files
        /// in the source.
        /// </summary>
        private bool MoveAllfilesTo(string sourceDirectory, string destinationDirectory, out string error)
        {
            error = string.Empty;
            var identifyPostfix = string.Format("{0}{1}{2}{3}{4}{5}", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second);
            var files = Directory.GetFiles(sourceDirectory);
            foreach (var file in files)
            {
                var destinationFile = Path.Combine(destinationDirectory, string.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(file), identifyPostfix, Path.GetExtension(file)));
                if (folderManager.MoveFile(file, destinationFile, out error) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Plans destinations without moving anything. It takes files from the verified directory,
        /// or from the batch directory when verified is empty, and computes the timestamp
        /// separately for each file. Keys are distinct source paths, so Add cannot meet a
        /// duplicate.
        /// </summary>
        private Dictionary<string, string> GetFailedFiles(DocumentInfoModel info, string destinationDirectory)
        {
            var list = new Dictionary<string, string>();
            string[] filePathes = Directory.GetFiles(info.VarifiedSizeDirectory);
            if (!filePathes.Any())
            {
                filePathes = Directory.GetFiles(info.BatchDirectory);
            }
            foreach (var path in filePathes)
            {
                var identifyPostfix = string.Format("{0}{1}{2}{3}{4}{5}", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second);
                var destinationFile = Path.Combine(destinationDirectory, string.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(path), identifyPostfix, Path.GetExtension(path)));
                list.Add(path, destinationFile);
            }
            return list;
        }

        /// <summary>
        /// Accepts only ".pdf", compared after lower-casing, so ".PDF" passes. The extension must
        /// include the dot and must not be null, since ToLower is called on it.
        /// </summary>
        private bool IsDocumentAccepted(string extension)
        {
            var acceptedExtensions = new string[] { ".pdf" };
            if (acceptedExtensions.Contains(extension.ToLower()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The limits are binary: 104857600 is 100 x 1024 x 1024 and 524288000 is 500 x 1024 x
        /// 1024. A file of exactly the limit fails because the test is strictly less-than.
        /// FileInfo.Length throws if the file is missing.
        /// </summary>
        private bool IsValidDocumentSize(ElnoLix.Utilities.Enums.SplitTypes documentRecipientType, string path, out string error)
        {
            error = string.Empty;
            var file = new FileInfo(path);
            if (documentRecipientType == ElnoLix.Utilities.Enums.SplitTypes.NoSplit)
            {
                long size = 104857600;  // around 100M
                if (file.Length < size)
                {
                    return true;
                }
                error = " Error: file over 100MB.";
            }
            else
            {
                long size = 524288000;  // around 500M
                if (file.Length < size)
                {
                    return true;
                }
                error = " Error: file over 500MB.";
            }

            return false;
        }

        /// <summary>
        /// Any side type other than OneSide reads as double-sided, and any print type other than
        /// BlackAndWhite reads as colour. For example, OneSide with BlackAndWhite gives
        /// "Single-sided, Black".
        /// </summary>
        private string FormtPrintText(int documentSideTypeId, int printTypeId)
        {
            string printedText;
            if (documentSideTypeId == (int)CyneTro.Enums.DocumentSideTypes.OneSide)
            {
                printedText = "Single-sided, ";
            }
            else
            {
                printedText = "Double-sided, ";
            }

            if (printTypeId == (int)CyneTro.Enums.PrintTypes.BlackAndWhite)
            {
                printedText += "Black";
            }
            else
            {
                printedText += "Colour";
            }

            return printedText;
        }

        /// <summary>
        /// For Page, a count of 1 gives "Every page", 3 gives "3 Pages", and a missing count falls
        /// back to 1 and gives "1 Pages". Keyword gives "Keyword", and NoSplit or any other value
        /// gives "(none)".
        /// </summary>
        private string FormatSplitText(int? splitPageCount, ElnoLix.Utilities.Enums.SplitTypes splitType)
        {
            switch (splitType)
            {
                case ElnoLix.Utilities.Enums.SplitTypes.Page:
                    return splitPageCount == 1 ? "Every page" : $"{splitPageCount.GetValueOrDefault(1)} Pages";
                case ElnoLix.Utilities.Enums.SplitTypes.Keyword:
                    return "Keyword";
                case ElnoLix.Utilities.Enums.SplitTypes.NoSplit:
                default:
                    return "(none)";
            }
        }

        /// <summary>
        /// An unlisted postage type gives an empty string rather than an error, so the grid shows a
        /// blank delivery cell.
        /// </summary>
        private string FormatDeliveryTypeText(ElnoLix.Utilities.Enums.PostageTypes deliveryType)
        {
            switch (deliveryType)
            {
                case ElnoLix.Utilities.Enums.PostageTypes.FirstClass:
                    return "1st Class";
                case ElnoLix.Utilities.Enums.PostageTypes.SecondClass:
                    return "2nd Class";
                case ElnoLix.Utilities.Enums.PostageTypes.Priority:
                    return "Priority";
                case ElnoLix.Utilities.Enums.PostageTypes.Eco:
                    return "Eco";
                default:
                    return string.Empty;
            }
        }
    }
}
