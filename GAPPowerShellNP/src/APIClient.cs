using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using GAPAPI;

namespace GAPPowerShellNP
{
    /// <summary>
    /// PowerShell-facing wrapper around one GAP API client. Every public operation goes through
    /// Invoke, so failures come back as result objects rather than exceptions. Holds at most one
    /// client at a time.
    /// </summary>
    public class APIClient
    {
        private GAPAPIClientFactory _gapApiClientFactory;
        private GAPAPIClient _gapApiClient;
        public APIClient()
        {

        }

        /// <summary>
        /// Attaches to an already running process. Blocks until the connect task finishes. A
        /// failure to connect throws out of Start; it is not turned into a result.
        /// </summary>
        public void Start(Process process)
        {
            // A null program path is passed because this overload attaches to an existing process
            // and does not launch one.
            _gapApiClientFactory = new GAPAPIClientFactory(null);
            // A client held from an earlier Start is let go first.
            _gapApiClient?.Dispose();
            // 2000 is passed as the wait argument for the existing-process connection.
            var client = _gapApiClient = _gapApiClientFactory.CreateClientExistingAsync(process, 2000).Result;
            // Clearing the field on Closed is what makes later calls report "GAP process has
            // exited" through Invoke; a client let go earlier clears nothing.
            _gapApiClient.Closed += () => { if (_gapApiClient == client) _gapApiClient = null; };
        }

        /// <summary>
        /// Connects for the given file. When the name is a project file, it first tries an existing
        /// instance for that file. A new instance is started only if no client is held after that
        /// step.
        /// </summary>
        public void Start(string gapProgramPath, string fileName)
        {
            _gapApiClientFactory = new GAPAPIClientFactory(gapProgramPath);
            // A client held from an earlier Start is let go first, so this file gets its own.
            _gapApiClient?.Dispose();
            _gapApiClient = null;
            if (API.IsProjectFileName(fileName))
            {
                // If this task fails, .Result throws and Start does not fall back to creating a
                // new instance.
                _gapApiClient = _gapApiClientFactory.CreateClientExistingAsync(fileName, 2000).Result;
            }
            // True when the name is not a project file, or when attaching returned no client.
            if (_gapApiClient == null)
            {
                // 20000 and 2000 are passed as the two wait arguments for launching a new
                // instance, so a launch can block the caller for much longer than an attach.
                _gapApiClient = _gapApiClientFactory.CreateClientNewAsync(fileName, 20000, 2000).Result;
            }
            // Subscribed after either path so both attached and newly launched clients clear the
            // field on exit.
            var started = _gapApiClient;
            _gapApiClient.Closed += () => { if (_gapApiClient == started) _gapApiClient = null; };
        }

        /// <summary>
        /// Queries the tool on every read; nothing is cached. On failure it yields an error result
        /// rather than throwing.
        /// </summary>
        public StringResult ProjectFileName => GetProjectFileName();

        /// <summary>
        /// Like ProjectFileName, each read is a fresh round trip through Invoke.
        /// </summary>
        public StringResult Alias => GetAlias();

        /// <summary>
        /// Does nothing when no client was started or the Closed handler has already cleared the
        /// field.
        /// </summary>
        public void DisconnectClient()
        {
            // Any exception from Dispose propagates to the caller; this call does not go through
            // Invoke.
            _gapApiClient?.Dispose();
        }

        /// <summary>
        /// Runs one call against the connected tool and turns any exception into an error result of
        /// the caller's result type, so callers never see a throw. If executeAPI returns normally,
        /// its value passes through unchanged, including any failure code the tool itself reported.
        /// </summary>
        private T Invoke<T>(Func<GAPAPIClient, T> executeAPI, Func<Result, T> createExceptionResult)
        {
            // Stays null only when executeAPI returns normally; on every other path it is set
            // before the code below runs.
            Exception exception = null;
            try
            {
                // The Closed handler sets the client to null when the tool exits, so this check
                // stops the call and reports "GAP process has exited" instead of a
                // NullReferenceException.
                if (_gapApiClient == null)
                {
                    throw new Exception("GAP process has exited");
                }
                //Put the contents of this method in a try block to avoid errors that look like this:
                //        System.MethodAccessException: Attempt by method 'GAPLib.GAP.GAPAPIClient..ctor(System.String, System.Threading.SynchronizationContext)' to access method 'GAPLib.API.IsGAPDevFileName(System.String)' failed.
                //        at GAPLib.GAP.GAPAPIClientFactory.CreateClientExistingAsync(String processName)
                try
                {
                    // Each wrapper passes a lambda that blocks on .Result. A failure inside the
                    // task therefore arrives as an AggregateException, not as the tool's own
                    // exception type.
                    return executeAPI(_gapApiClient);
                }
                catch (Exception e)
                {
                    // Records the exception and falls through to the shared error path below
                    // instead of rethrowing.
                    exception = e;
                }
            }
            catch (Exception e)
            {
                // The outer catch sees the "process has exited" throw and anything that escapes
                // the inner block. It never overwrites an exception the inner catch already
                // recorded.
                if (exception == null)
                {
                    exception = e;
                }
            }

            // A plain Exception reports its message alone. Any derived type gets its full type
            // name appended. For example, "GAP process has exited" stays as is, while a blocked
            // task failure reads "One or more errors occurred. [System.AggregateException]".
            Type exceptionType = exception.GetType();
            string exceptionMessage = exceptionType.Equals(typeof(Exception)) ?
                exception.Message :
                exception.Message + " [" + exceptionType.FullName + "]";
            // Every thrown failure maps to EnvironmentError, whatever its cause. Callers can tell
            // a broken bridge apart from a failure the tool returned only by this code.
            return createExceptionResult(new Result()
            {
                ResultCode = ResultCode.EnvironmentError,
                Details = exceptionMessage
            });
        }

        /// <summary>
        /// Collapses every outcome other than Success, including a missing client or a thrown
        /// exception, into false.
        /// </summary>
        [Description("Attempts to ping a API and returns a boolean indicating whether the ping was successful")]
        public bool TryPing()
        {
            // Ping already runs through Invoke, so this never throws for a failed call.
            return Ping().ResultCode == ResultCode.Success;
        }

        /// <summary>
        /// These converters share their result type's name so they can be passed as method groups
        /// to Invoke. Each puts the error Result into the typed result's Result property and leaves
        /// every other member at its default.
        /// </summary>
        private static Result Result(Result r) => r;
        private static BooleanResult BooleanResult(Result r) => new BooleanResult() { Result = r };
        private static IntegerResult IntegerResult(Result r) => new IntegerResult() { Result = r };
        private static BoundsResult BoundsResult(Result r) => new BoundsResult() { Result = r };
        private static StringResult StringResult(Result r) => new StringResult() { Result = r };
        private static ResultArrayResult ResultArrayResult(Result r) => new ResultArrayResult() { Result = r };
        private static StringArrayResult StringArrayResult(Result r) => new StringArrayResult() { Result = r };
        private static CompletenessResult CompletenessResult(Result r) => new CompletenessResult() { Result = r };
        private static ProjectLoadResult ProjectLoadResult(Result r) => new ProjectLoadResult() { Result = r };
        private static ImportTunablesResult ImportTunablesResult(Result r) => new ImportTunablesResult() { Result = r };
        private static DatabaseImportResult DatabaseImportResult(Result r) => new DatabaseImportResult() { Result = r };
        private static PublicationsResult PublicationsResult(Result r) => new PublicationsResult() { Result = r };
        private static TemplatePropertiesResult TemplatePropertiesResult(Result r) => new TemplatePropertiesResult() { Result = r };
        private static ProjectPropertiesResult ProjectPropertiesResult(Result r) => new ProjectPropertiesResult() { Result = r };
        private static ModulePropertiesResult ModulePropertiesResult(Result r) => new ModulePropertiesResult() { Result = r };
        private static SheetPropertiesResult SheetPropertiesResult(Result r) => new SheetPropertiesResult() { Result = r };
        private static BlockPropertiesResult BlockPropertiesResult(Result r) => new BlockPropertiesResult() { Result = r };
        private static FieldPropertiesResult FieldPropertiesResult(Result r) => new FieldPropertiesResult() { Result = r };
        private static InputValueResult InputValueResult(Result r) => new InputValueResult() { Result = r };
        private static ModuleExportSpecResult ModuleExportSpecResult(Result r) => new ModuleExportSpecResult() { Result = r };
        /// <summary>
        /// ErrorResult follows the same pattern; a new converter is needed for each result type
        /// before a wrapper can return it.
        /// </summary>
        private static ErrorResult ErrorResult(Result r) => new ErrorResult() { Result = r };

        /// <summary>
        /// This method exercises the API by making a simple method call from GAP. It returns a success message if the API is responsive.
        /// </summary>
        public Result Ping()
        {
            // Used by TryPing as the liveness check; an error result here means either the tool
            // refused or the bridge could not reach it.
            return Invoke(apiClient => apiClient.PingAsync().Result, Result);
        }

        // API_Log methods

        /// <summary>
        /// Enables logging of methods called on the API.
        /// </summary>
        /// <param name="logFileName">Name of text file to log 'public' API method calls (and certain variants).</param>
        public Result EnableAPILog(string logFileName)
        {
            // The log is written by the tool, not by this class; the file name is passed through
            // as given.
            return Invoke(apiClient => apiClient.EnableAPILogAsync(logFileName).Result, Result);
        }

        public Result DisableAPILog()
        {
            return Invoke(apiClient => apiClient.DisableAPILogAsync().Result, Result);
        }

        public Result EnableUserEditing()
        {
            return Invoke(apiClient => apiClient.EnableUserEditingAsync().Result, Result);
        }

        public Result DisableUserEditing()
        {
            return Invoke(apiClient => apiClient.DisableUserEditingAsync().Result, Result);
        }

        public Result EnablePrivilegedAPIFunctions(string account)
        {
            // Per the notes below, this must succeed before privileged calls such as
            // OLC_ReplaceWithArchivedRevision.
            return Invoke(apiClient => apiClient.EnablePrivilegedAPIFunctionsAsync(account).Result, Result);
        }

        /// <summary>
        /// Returns the currently opened project to the file version of the specified revision number.
        /// Prior to executing this method the function call EnablePrivilegedAPIFunctions should be executed:
        /// apiClient.EnablePrivilegedAPIFunctions(account);
        /// </summary>
        /// <param name="revisionNumber">The revision number to swap to.</param>
        public Result OLC_ReplaceWithArchivedRevision(int revisionNumber)
        {
            // Replaces the open project's contents, so unsaved edits are at stake. Call
            // EnablePrivilegedAPIFunctions first.
            return Invoke(apiClient => apiClient.OLC_ReplaceWithArchivedRevisionAsync(revisionNumber).Result, Result);
        }

        /// <summary>
        /// Set the Always-On-Top flag for all GAPs.
        /// This call will persist between sessions of GAP.
        /// </summary>
        public Result SetAlwaysOnTop()
        {
            return Invoke(apiClient => apiClient.SetAlwaysOnTopAsync().Result, Result);
        }

        /// <summary>
        /// Reset the Always-On-Top flag for all GAPs.
        /// This call will persist between sessions of GAP.
        /// </summary>
        public Result ResetAlwaysOnTop()
        {
            return Invoke(apiClient => apiClient.ResetAlwaysOnTopAsync().Result, Result);
        }


        /// <summary>
        /// Set an alias (nickname) for this particular instance of GAP.
        /// This alias will be used to identify GAP (and its associated project) when it is registered with Data Dispatch.
        /// If using the API this method can be called just after the API call: OpenProject().
        /// </summary>
        public Result SetAlias(string alias)
        {
            // Set after OpenProject when the alias must identify the project on registration.
            return Invoke(apiClient => apiClient.SetAliasAsync(alias).Result, Result);
        }

        public StringResult GetAlias()
        {
            return Invoke(apiClient => apiClient.GetAliasAsync().Result, StringResult);
        }

        /// <summary>
        /// Close any dialog boxes which are possibly opened within GAP.
        /// </summary>
        public Result CloseDialogs()
        {
            return Invoke(apiClient => apiClient.CloseDialogsAsync().Result, Result);
        }

        /// <summary>
        /// Closes GAP.
        /// </summary>
        public Result Close()
        {
            // Closing the tool raises Closed, which clears the client. Any later call returns "GAP
            // process has exited" until Start runs again.
            return Invoke(apiClient => apiClient.CloseAsync().Result, Result);
        }

        // Miscellaneous API methods

        /// <summary>
        /// Returns GAP version string (in similar format as displayed in About... box).
        /// </summary>
        public StringResult GetGAPVersion()
        {
            return Invoke(apiClient => apiClient.GetGAPVersionAsync().Result, StringResult);
        }

        // Project-level API methods


        /// <summary>
        /// Returns a container containing project level properties.
        /// </summary>
        public ProjectPropertiesResult GetProjectProperties()
        {
            return Invoke(apiClient => apiClient.GetProjectPropertiesAsync().Result, ProjectPropertiesResult);
        }

        /// <summary>
        /// Returns the current project's file name with full path name.
        /// No error is reported if project hasn't been saved yet - an empty string will be returned.
        /// </summary>
        public StringResult GetProjectFileName()
        {
            return Invoke(apiClient => apiClient.GetProjectFileNameAsync().Result, StringResult);
        }

        /// <summary>
        /// Returns the project change log. This method returns a list of the project-wide events that have been logged in the fplc project saved file.
        /// </summary>
        public StringArrayResult GetProjectChangeLog()
        {
            return Invoke(apiClient => apiClient.GetProjectChangeLogAsync().Result, StringArrayResult);
        }

        /// <summary>
        /// Returns a container of container of string values that represents the project lines from (*.xif) export file.
        /// Project lines start with "PROJ".
        /// </summary>
        public PublicationsResult GetProjectPublications()
        {
            return Invoke(apiClient => apiClient.GetProjectPublicationsAsync().Result, PublicationsResult);
        }

        /// <summary>
        /// Returns true if the current project has been published. Modules can still be added after the project has been published.
        /// </summary>
        public BooleanResult IsProjectPublished()
        {
            return Invoke(apiClient => apiClient.IsProjectPublishedAsync().Result, BooleanResult);
        }


        public BooleanResult HasProjectBeenPublished()
        {
            return Invoke(apiClient => apiClient.HasProjectBeenPublishedAsync().Result, BooleanResult);
        }

        /// <summary>
        /// Returns publish status string as displayed on the edit project dialog under the Publication tab page. The argument discardChangeLogOnFirstPublish, is an option that discards
        /// the EDIT lines (change log entries) once the project has been first published (resets version number to 1.0).
        /// </summary>
        public StringResult PublishProject(string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            // Returns the status text on success; with discardChangeLogOnFirstPublish true, a
            // first publish drops EDIT lines and resets the version to 1.0.
            return Invoke(apiClient => apiClient.PublishProjectAsync(revision, approval, description, discardChangeLogOnFirstPublish).Result, StringResult);
        }


        public Result UnPublishProject()
        {
            return Invoke(apiClient => apiClient.UnPublishProjectAsync().Result, Result);
        }

        /// <summary>
        /// Returns the fully qualified file name of the coder.exe as it is configured via the GAP environment settings.
        /// This explicit filename is later translated in the GAP source code into either the COEXE value (for projects compiled for the LM) or OLCCOEXE (for OLC).
        /// </summary>
        public StringResult GetCoderExecutablePath()
        {
            return Invoke(apiClient => apiClient.GetCoderExecutablePathAsync().Result, StringResult);
        }

        /// <summary>
        /// Returns the fully qualified filename of the NETSIMcoder.exe as it is configured via the GAP environment.
        /// </summary>
        public StringResult GetNetsimCoderExecutablePath()
        {
            return Invoke(apiClient => apiClient.GetNetsimCoderExecutablePathAsync().Result, StringResult);
        }

        /// <summary>
        /// Returns the Library File File Spec, as entered in step 4 of the Build Coder File dialog. The filespec may include macros such as File, FileName, Blockname, and Product.
        /// </summary>
        public StringResult GetCdrFileSpec()
        {
            return Invoke(apiClient => apiClient.GetCdrFileSpecAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the Library File File Spec, as specified in step 4 of the Build Coder File dialog. The filespec may include macros such as File, FileName, Blockname, and Product.
        /// Literal strings are also allowed. However, macro file specs allow the use of wildcards, e.g. '../MW-DDC/CDRs/File' would store CDRs within a 'CDRs' directory on the 'MW-DDC' path.
        /// The end result of a macro file spec such as '../MW-DDC/CDRs/File' would be that the CDR would be stored on the 'MW-DDC' path sub-directory 'CDRs'.
        /// </summary>
        public Result SetCdrFileSpec(string fileSpec)
        {
            return Invoke(apiClient => apiClient.SetCdrFileSpecAsync(fileSpec).Result, Result);
        }

        /// <summary>
        /// Returns the fully qualified file path of a successfully built .CDR file.
        /// </summary>
        public StringResult GetCdrFilePath()
        {
            return Invoke(apiClient => apiClient.GetCdrFilePathAsync().Result, StringResult);
        }

        /// <summary>
        /// Return a container containing template level properties.
        /// </summary>
        public TemplatePropertiesResult GetTemplateProperties()
        {
            return Invoke(apiClient => apiClient.GetTemplatePropertiesAsync().Result, TemplatePropertiesResult);
        }

        /// <summary>
        /// Returns a list containing all known BlockType names. Set optional Boolean parameter to true to include restricted block names.
        /// </summary>
        public StringArrayResult GetAllTemplateBlockTypes(bool includeRestrictedBlockTypes)
        {
            return Invoke(apiClient => apiClient.GetAllTemplateBlockTypesAsync(includeRestrictedBlockTypes).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns a list of all the modules that are in the project.
        /// </summary>
        public StringArrayResult GetModuleNames()
        {
            return Invoke(apiClient => apiClient.GetModuleNamesAsync().Result, StringArrayResult);
        }

        /// <summary>
        /// Returns a list of the items in the group. Use GetModuleNames to get a list of the root items that may also be module groups.
        /// </summary>
        public StringArrayResult GetModuleGroupItemNames(int rootItemNumber)
        {
            return Invoke(apiClient => apiClient.GetModuleGroupItemNamesAsync(rootItemNumber).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns the module group path strings.
        /// </summary>
        public StringArrayResult GetModuleGroupPaths()
        {
            return Invoke(apiClient => apiClient.GetModuleGroupPathsAsync().Result, StringArrayResult);
        }

        /// <summary>
        /// Sets the module group path strings.
        /// </summary>
        public Result SetModuleGroupPaths(string[] moduleGroupPaths)
        {
            return Invoke(apiClient => apiClient.SetModuleGroupPathsAsync(moduleGroupPaths).Result, Result);
        }

        /// <summary>
        /// Creates a new module group from the list of modules listed.
        /// The list of modules must be at the same level. If the modules are the same level,
        /// then the routine will look to see if any enclosing group needs to be created with the InsertAfter and
        /// then create or append the new group to that group.
        /// </summary>
        public Result CreateModuleGroup(int rootItemNumber, string groupName, string[] moduleNames)
        {
            // The listed modules must sit at one level, otherwise the tool rejects the group.
            return Invoke(apiClient => apiClient.CreateModuleGroupAsync(rootItemNumber, groupName, moduleNames).Result, Result);
        }

        /// <summary>
        /// Creates a new module group from the list of modules listed.
        /// The group is created at the level of the module named 'moduleName'
        /// </summary>
        public Result CreateModuleGroupAt(string moduleName, string groupName, string[] moduleNames)
        {
            return Invoke(apiClient => apiClient.CreateModuleGroupAtAsync(moduleName, groupName, moduleNames).Result, Result);
        }

        /// <summary>
        /// Find the module group given a list of modules within.
        /// Rename it to the input.
        /// If the named module group is not found, check each module within listNames to identify a group to rename
        /// </summary>
        public Result RenameModuleGroup(int rootItemNumber, string newName)
        {
            return Invoke(apiClient => apiClient.RenameModuleGroupAsync(rootItemNumber, newName).Result, Result);
        }

        /// <summary>
        /// Find the module group given the named module.
        /// Rename it to the input.
        /// </summary>
        public Result RenameModuleGroupContaining(string moduleName, string newName)
        {
            return Invoke(apiClient => apiClient.RenameModuleGroupContainingAsync(moduleName, newName).Result, Result);
        }

        /// <summary>
        /// Find the module group given a list of modules within.
        /// Dissolve it.
        /// If the named module group is not found, check each module within listNames to identify a group to dissolve
        /// </summary>
        public Result DissolveModuleGroup(int rootItemNumber)
        {
            return Invoke(apiClient => apiClient.DissolveModuleGroupAsync(rootItemNumber).Result, Result);
        }

        /// <summary>
        /// Find the module group given the named module.
        /// Dissolve it.
        /// </summary>
        public Result DissolveModuleGroupContaining(string moduleName)
        {
            return Invoke(apiClient => apiClient.DissolveModuleGroupContainingAsync(moduleName).Result, Result);
        }

        /// <summary>
        /// Opens a specified project file. Optionally open with a dependent template filename. This method will open the project file salient to GAP's current default project type setting. If GAP default project
        /// type differs from the temporary (*.tmp) file, the dependent template filename (full path required) is used to reinterpret the project's data.
        /// </summary>
        public Result OpenProject(string fileName)
        {
            // Project type mismatch handling is done by the tool; this wrapper adds no checks on
            // fileName.
            return Invoke(apiClient => apiClient.OpenProjectAsync(fileName).Result, Result);
        }

        /// <summary>
        /// Opens a specified project file with specified dependent product filename and allows the user to specify different actions for what to do if a device or datatype is not recognized.
        /// </summary>
        public ProjectLoadResult CoerceConvertProject(string fileName, string templateFileName)
        {
            // Unlike OpenProject, this returns a ProjectLoadResult carrying the outcome of
            // converting unrecognised items.
            return Invoke(apiClient => apiClient.CoerceConvertProjectAsync(fileName, templateFileName).Result, ProjectLoadResult);
        }

        /// <summary>
        /// Saves the current project to its original location and name. Optionally set saveComments input argument to a string of comments to insert into savemsg.txt message file.
        /// </summary>
        public Result SaveProject(string saveComments = null)
        {
            // A null saveComments is forwarded as is; it is the default, so a plain call adds no
            // comment.
            return Invoke(apiClient => apiClient.SaveProjectAsync(saveComments).Result, Result);
        }

        /// <summary>
        /// Saves the current project to a specified project file. Optionally set saveComments input argument to a string of comments to insert into savemsg.txt message file.
        /// </summary>
        public Result SaveProjectAs(string fileName, string saveComments = null)
        {
            // Same as SaveProject, but also changes where later SaveProject calls write.
            return Invoke(apiClient => apiClient.SaveProjectAsAsync(fileName, saveComments).Result, Result);
        }


        /// <summary>
        /// Return whether the project is to be downloaded as external mode or not.
        /// </summary>
        public BooleanResult GetExternalMode()
        {
            return Invoke(apiClient => apiClient.GetExternalModeAsync().Result, BooleanResult);
        }

        /// <summary>
        /// Set the project to be downloaded as external mode or not.
        /// </summary>
        public Result SetExternalMode(bool set)
        {
            return Invoke(apiClient => apiClient.SetExternalModeAsync(set).Result, Result);
        }

        /// <summary>
        /// Returns the size name for the project coversheet as specified in the Project Properties CDR tab dialog box. The size name examples include: A, B, C, D, E.
        /// </summary>
        public StringResult GetProjectCoverSheetSize()
        {
            return Invoke(apiClient => apiClient.GetProjectCoverSheetSizeAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the size name for the project coversheet as specified.
        /// </summary>
        public Result SetProjectCoverSheetSize(string sizeName)
        {
            return Invoke(apiClient => apiClient.SetProjectCoverSheetSizeAsync(sizeName).Result, Result);
        }

        /// <summary>
        /// Returns the title for the project coversheet as specified in the Project Properties CDR tab dialog box. Normally this is the project file base name (as displayed in Title bar) and would show
        /// up in lower right area of the coversheet.
        /// </summary>
        public StringResult GetProjectTitle()
        {
            return Invoke(apiClient => apiClient.GetProjectTitleAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the title for the project coversheet as specified.
        /// </summary>
        public Result SetProjectTitle(string title)
        {
            return Invoke(apiClient => apiClient.SetProjectTitleAsync(title).Result, Result);
        }

        /// <summary>
        /// Returns the company name for the project coversheet as specified in the Project Properties CDR tab dialog box.
        /// </summary>
        public StringResult GetProjectCompanyName()
        {
            return Invoke(apiClient => apiClient.GetProjectCompanyNameAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the company name for the project coversheet as specified.
        /// </summary>
        public Result SetProjectCompanyName(string companyName)
        {
            return Invoke(apiClient => apiClient.SetProjectCompanyNameAsync(companyName).Result, Result);
        }

        public StringResult GetProjectCompanyInfo()
        {
            return Invoke(apiClient => apiClient.GetProjectCompanyInfoAsync().Result, StringResult);
        }

        public Result SetProjectCompanyInfo(string companyInfo)
        {
            return Invoke(apiClient => apiClient.SetProjectCompanyInfoAsync(companyInfo).Result, Result);
        }

        public StringResult GetProjectProjectNumber()
        {
            return Invoke(apiClient => apiClient.GetProjectProjectNumberAsync().Result, StringResult);
        }

        public Result SetProjectProjectNumber(string projectNumber)
        {
            return Invoke(apiClient => apiClient.SetProjectProjectNumberAsync(projectNumber).Result, Result);
        }

        public StringResult GetProjectItemNumber()
        {
            return Invoke(apiClient => apiClient.GetProjectItemNumberAsync().Result, StringResult);
        }

        public Result SetProjectItemNumber(string itemNumber)
        {
            return Invoke(apiClient => apiClient.SetProjectItemNumberAsync(itemNumber).Result, Result);
        }

        public StringResult GetProjectCodeIdentNo()
        {
            return Invoke(apiClient => apiClient.GetProjectCodeIdentNoAsync().Result, StringResult);
        }

        public Result SetProjectCodeIdentNo(string codeIdentNo)
        {
            return Invoke(apiClient => apiClient.SetProjectCodeIdentNoAsync(codeIdentNo).Result, Result);
        }

        /// <summary>
        /// Returns the comment string for the overall project which would appear in the project properties dialog box.
        /// </summary>
        public StringResult GetProjectComments()
        {
            return Invoke(apiClient => apiClient.GetProjectCommentsAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the comment string for the overall project.
        /// </summary>
        public Result SetProjectComments(string comments)
        {
            return Invoke(apiClient => apiClient.SetProjectCommentsAsync(comments).Result, Result);
        }

        /// <summary>
        /// Returns the comment string regarding the approval state of the current project.
        /// The message is freely configurable via the APPROVAL special label text dialog, accessible from the CDR Properties Tab of Project Properties.
        /// </summary>
        public StringResult GetProjectCoverSheetNotice()
        {
            return Invoke(apiClient => apiClient.GetProjectCoverSheetNoticeAsync().Result, StringResult);
        }

        /// <summary>
        /// Sets the comment string regarding the approval state of the current project.
        /// </summary>
        public Result SetProjectCoverSheetNotice(string coverSheetNotice)
        {
            return Invoke(apiClient => apiClient.SetProjectCoverSheetNoticeAsync(coverSheetNotice).Result, Result);
        }

        // Module-level API methods

        /// <summary>
        /// Inserts a new module at the specified root item and group module number.
        /// </summary>
        public StringResult InsertNewModule(int rootItemNumber, int groupModuleNumber, string newModuleName)
        {
            return Invoke(apiClient => apiClient.InsertNewModuleAsync(rootItemNumber, groupModuleNumber, newModuleName).Result, StringResult);
        }

        /// <summary>
        /// Inserts a module before the specified module.
        /// </summary>
        public StringResult InsertNewModuleBefore(string moduleName, string newModuleName)
        {
            return Invoke(apiClient => apiClient.InsertNewModuleBeforeAsync(moduleName, newModuleName).Result, StringResult);
        }

        /// <summary>
        /// Inserts a module after the specified object name.
        /// An empty string indicates the module should be appended to the end of the group.
        /// </summary>
        public StringResult InsertNewModuleAfter(string moduleName, string newModuleName)
        {
            // An empty moduleName appends the new module to the end of the group.
            return Invoke(apiClient => apiClient.InsertNewModuleAfterAsync(moduleName, newModuleName).Result, StringResult);
        }

        /// <summary>
        /// Adds a new module at the end of the project. This will add the new module after all items at the root level
        /// </summary>
        public StringResult AppendNewModule(string newModuleName)
        {
            return Invoke(apiClient => apiClient.AppendNewModuleAsync(newModuleName).Result, StringResult);
        }

        /// <summary>
        /// Deletes the specified module's logic sheets and blocks from the project.
        /// </summary>
        public Result DeleteModule(string moduleName)
        {
            // Removes the module's sheets and blocks; nothing here asks for confirmation, and Undo
            // is the only way back.
            return Invoke(apiClient => apiClient.DeleteModuleAsync(moduleName).Result, Result);
        }

        /// <summary>
        /// Moves all of the specified module's logic sheets and blocks to the other module in the project and then deletes the specified module.
        /// Module names are case insensitive.
        /// destinationSheetNumber is 1-based, and will be incremented by the number of sheets found in the soureModule.
        /// </summary>
        public Result MergeModule(string sourceModuleName, string destinationModuleName, int destinationSheetNumber)
        {
            // Sheet numbers are 1-based. For example, merging a 3-sheet source at destination
            // sheet 2 places its sheets at 2, 3 and 4, and later destination sheets shift by 3.
            return Invoke(apiClient => apiClient.MergeModuleAsync(sourceModuleName, destinationModuleName, destinationSheetNumber).Result, Result);
        }

        /// <summary>
        /// Inserts a new module after the existing module and moves the specified sheet and all subsequent sheets to the newly inserted module. The new module is named by the next unique Name Index value in combination with "Module."
        /// </summary>
        public Result SplitModule(string moduleName, string splitModuleName, int splitSheetNumber)
        {
            // splitSheetNumber and every later sheet move to the new module.
            return Invoke(apiClient => apiClient.SplitModuleAsync(moduleName, splitModuleName, splitSheetNumber).Result, Result);
        }

        /// <summary>
        /// Moves the specified number of sheets from the source module to the destination module.
        /// </summary>
        public Result TransferSheets(string sourceModuleName, int sourceSheetNumber, string destinationModuleName, int destinationSheetNumber, int transferCount)
        {
            // Moves transferCount sheets starting at sourceSheetNumber; both sheet numbers are
            // 1-based, as elsewhere in this API.
            return Invoke(apiClient => apiClient.TransferSheetsAsync(sourceModuleName, sourceSheetNumber, destinationModuleName, destinationSheetNumber, transferCount).Result, Result);
        }

        /// <summary>
        /// Renames the specified module.
        /// If the module does not exist, an empty string is returned.
        /// If the new module name already exists, the original module name will be returned.
        /// </summary>
        public StringResult RenameModule(string moduleName, string newName)
        {
            // Check the returned name: empty means the module was missing, and the original name
            // means newName was taken. Both can arrive with a non-error code.
            return Invoke(apiClient => apiClient.RenameModuleAsync(moduleName, newName).Result, StringResult);
        }

        /// <summary>
        /// Unlocks the specified module with the specified password.
        /// </summary>
        public Result UnlockModule(string moduleName, string password)
        {
            return Invoke(apiClient => apiClient.UnlockModuleAsync(moduleName, password).Result, Result);
        }

        /// <summary>
        /// Changes the locked state of the specified module to be locked with the specified password, splitting the sheets if needed.
        /// </summary>
        public Result SetModulePassword(string moduleName, string password)
        {
            return Invoke(apiClient => apiClient.SetModulePasswordAsync(moduleName, password).Result, Result);
        }

        /// <summary>
        /// Locks the specified module with its current password.
        /// </summary>
        public Result LockModule(string moduleName)
        {
            return Invoke(apiClient => apiClient.LockModuleAsync(moduleName).Result, Result);
        }

        /// <summary>
        /// If true, Relogic compilation and Build coder operations are disallowed when this module is locked.
        /// </summary>
        public Result SetDisallowBuildWhenLocked(string moduleName, bool disallow)
        {
            return Invoke(apiClient => apiClient.SetDisallowBuildWhenLockedAsync(moduleName, disallow).Result, Result);
        }

        /// <summary>
        /// Returns true if Relogic compilation and Build coder operations are disallowed when this module is locked.
        /// </summary>
        public BooleanResult GetDisallowBuildWhenLocked(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetDisallowBuildWhenLockedAsync(moduleName).Result, BooleanResult);
        }

        /// <summary>
        /// Sets whether Relogic viewing of the module's logic sheets is allowed while the module is locked. Note that viewing of non-module data is always allowed.
        /// </summary>
        public Result SetModuleSheetsAllowViewWhenLocked(string moduleName, bool allowView)
        {
            return Invoke(apiClient => apiClient.SetModuleSheetsAllowViewWhenLockedAsync(moduleName, allowView).Result, Result);
        }

        /// <summary>
        /// Imports an existing project module into the currently opened project.
        /// The exported module being imported must have been exported via the ExportModule method or by exporting via the GAP ProjectHome explorer context menu.
        /// If there is not enough room on the current pages, the code will add pages to the current template definition.
        /// </summary>
        public Result ImportModule(string fileName)
        {
            // The file must come from ExportModule or the explorer export; the tool may add pages
            // to the template to fit it.
            return Invoke(apiClient => apiClient.ImportModuleAsync(fileName).Result, Result);
        }

        public ResultArrayResult UpdateModulesFromFolder(string folderPath, bool xml)
        {
            // One Result per module in the array, so a batch can partly succeed while the outer
            // result is Success.
            return Invoke(apiClient => apiClient.UpdateModulesFromFolderAsync(folderPath, xml).Result, ResultArrayResult);
        }

        /// <summary>
        /// Exports blocks and logic sheets on the specified module.
        /// Note - if productPath settings are different between modules being exported, the export will fail due to the
        /// path differences.
        /// This method is under revision which will address the ability to export when product paths are different - update
        /// available sometime after Dec 2014.
        /// </summary>
        public Result ExportModule(string moduleName, string fileName, bool xml = false)
        {
            // xml defaults to false, so the non-XML format is written unless asked otherwise.
            return Invoke(apiClient => apiClient.ExportModuleAsync(moduleName, fileName, xml).Result, Result);
        }

        public ResultArrayResult ExportAllModules(string folderPath, bool xml = false)
        {
            // Returns one Result per module; inspect each entry, not only the outer code.
            return Invoke(apiClient => apiClient.ExportAllModulesAsync(folderPath, xml).Result, ResultArrayResult);
        }

        public ModuleExportSpecResult GetDefaultModuleExportSpec(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetDefaultModuleExportSpecAsync(moduleName).Result, ModuleExportSpecResult);
        }

        /// <summary>
        /// Exports modules with object-based flags allowing the exclusion of certain data in the export xml file.
        /// </summary>
        public Result ExportModuleBySpec(string exportFileName, ModuleExportSpec exportSpec)
        {
            // Start from GetDefaultModuleExportSpec and change flags to exclude data.
            return Invoke(apiClient => apiClient.ExportModuleBySpecAsync(exportFileName, exportSpec).Result, Result);
        }

        /// <summary>
        /// Exports sheets and blocks on the specified module from the start sheet number for the number of sheets.
        /// Note - if productPath settings are different between modules being exported, the export will fail due to the
        /// path differences.
        /// Sheet numbers are 1-based - first sheet in a module is sheet number 1.
        /// This method is under revision which will address the ability to export when product paths are different - update
        /// available sometime after Dec 2014.
        /// </summary>
        public Result ExportModuleSheets(string moduleName, string fileName, int startSheetNumber, int exportSheetCount, bool xml)
        {
            // startSheetNumber is 1-based; with start 2 and count 3, sheets 2, 3 and 4 are
            // exported.
            return Invoke(apiClient => apiClient.ExportModuleSheetsAsync(moduleName, fileName, startSheetNumber, exportSheetCount, xml).Result, Result);
        }

        /// <summary>
        /// Exports module that exports only those blocks and properties that are PARAMETERIZATIONDATA in a module for sharing with other applications.
        /// </summary>
        public Result ExportModuleParameterization(string moduleName, string fileName)
        {
            return Invoke(apiClient => apiClient.ExportModuleParameterizationAsync(moduleName, fileName).Result, Result);
        }

        /// <summary>
        /// Imports parameterization data from an external module import (*.pim) file into an existing project module.
        /// </summary>
        public Result ImportModuleParameterization(string moduleName, string fileName)
        {
            return Invoke(apiClient => apiClient.ImportModuleParameterizationAsync(moduleName, fileName).Result, Result);
        }

        public ResultArrayResult ExportProject(string fileName, ModuleExportSpec[] exportSpecs)
        {
            return Invoke(apiClient => apiClient.ExportProjectAsync(fileName, exportSpecs).Result, ResultArrayResult);
        }

        /// <summary>
        /// Exports to a SQL database all data residing in a GAP project. The database has general GAP project statistics
        /// and a list of all of the GAP blocks and their parameter data.
        /// </summary>
        public ResultArrayResult ExportToDB(string databasePath)
        {
            return Invoke(apiClient => apiClient.ExportToDBAsync(databasePath).Result, ResultArrayResult);
        }

        /// <summary>
        /// Imports Name and OPC item and descriptions from an IN_OPC_Item tbl composite (general query) running under the temporary Microsoft Jet database engine (MSJET.DLL).
        /// The database argument must point to a valid SQL database consisting of the tbl_ExportProjectLogicBlocks table.
        /// The general query (composite) in SQL database must point to the same target tables from the SQL database as the SQL server target tables identified in the GAP XML configuration file.
        /// The query (composite) name must be named IN_OPC_Item.
        /// If the query tbl composite does not exist in the source SQL database (database) the method returns an error result.
        /// </summary>
        public DatabaseImportResult ImportFromTblQueryInDB(string databasePath)
        {
            return Invoke(apiClient => apiClient.ImportFromTblQueryInDBAsync(databasePath).Result, DatabaseImportResult);
        }

        /// <summary>
        /// Imports tunables from a csv file.
        /// If update argument is set to false, tunables that exist in GAP but not the CSV file are set to zero; those that exist in both CSV file and GAP project are updated with the CSV value.
        /// Both Sim and Hardware versions are set.
        /// This method checks the CSV table to ensure every field is configurable in GAP before changing any value, and if not all tunables or fields can be updated the import fails
        /// without updating any values.
        /// Extra tunables that are included in the csv file are ignored.
        /// If update argument is set to true, tunables that exist in GAP but not the csv file are not changed. Those that exist in both CSV file and GAP are updated with the CSV value.
        /// </summary>
        public ImportTunablesResult ImportTunables(string fileName, bool update)
        {
            // With update false, tunables missing from the CSV are set to zero. With update true,
            // they are left as they are. Either way, the import changes nothing if any field
            // cannot be updated.
            return Invoke(apiClient => apiClient.ImportTunablesAsync(fileName, update).Result, ImportTunablesResult);
        }

        /// <summary>
        /// Performs completeness checks for the currently loaded project. Returns a standard incompleteness error if the check failed.
        /// </summary>
        public CompletenessResult PerformCompletenessCheck()
        {
            // Incompleteness comes back in the CompletenessResult rather than as a thrown error.
            return Invoke(apiClient => apiClient.PerformCompletenessCheckAsync().Result, CompletenessResult);
        }

        /// <summary>
        /// Builds the coder file (.CDR) for the currently opened project.
        /// </summary>
        public CompletenessResult BuildCdrFile(string arguments)
        {
            // Returns a CompletenessResult because the build reports incompleteness the same way
            // as the check. GetCdrFilePath gives the output path after success.
            return Invoke(apiClient => apiClient.BuildCdrFileAsync(arguments).Result, CompletenessResult);
        }

        public CompletenessResult BuildOlcCdrFile()
        {
            return Invoke(apiClient => apiClient.BuildOlcCdrFileAsync().Result, CompletenessResult);
        }

        public CompletenessResult Compile(string arguments)
        {
            // arguments is passed through to the tool unmodified.
            return Invoke(apiClient => apiClient.CompileAsync(arguments).Result, CompletenessResult);
        }

        /// <summary>
        /// Goes to a specified GAP Module/LogSheet and x, y location within the LogSheet and centers GAP's LogSheet view to that location.
        /// </summary>
        public Result GotoLocation(string moduleName, int sheetNumber, float x, float y, float width, float height)
        {
            // Coordinates are in the tool's sheet units; x and y give the centre, and width and
            // height the span to show.
            return Invoke(apiClient => apiClient.GotoLocationAsync(moduleName, sheetNumber, x, y, width, height).Result, Result);
        }

        /// <summary>
        /// Goes to a specified block by centering the block in GAP. If the block is found, the sheet is also brought to the front.
        /// </summary>
        public Result GotoBlock(string blockName)
        {
            return Invoke(apiClient => apiClient.GoToBlockAsync(blockName).Result, Result);
        }

        public Result GotoField(string fieldName, bool openBlockProperties)
        {
            return Invoke(apiClient => apiClient.GoToFieldAsync(fieldName, openBlockProperties).Result, Result);
        }

        public Result OpenBlockProperties(string blockName, string fieldName)
        {
            return Invoke(apiClient => apiClient.OpenBlockPropertiesAsync(blockName, fieldName).Result, Result);
        }

        /// <summary>
        /// Returns true if GAP is currently online - this indicates the monitoring or signature capture is running.
        /// </summary>
        public BooleanResult IsMonitoring()
        {
            return Invoke(apiClient => apiClient.IsMonitoringAsync().Result, BooleanResult);
        }

        /// <summary>
        /// Starts monitoring GAP.
        /// </summary>
        public Result StartMonitoring()
        {
            return Invoke(apiClient => apiClient.StartMonitoringAsync().Result, Result);
        }

        /// <summary>
        /// Starts monitoring of the GAP Project with the named control.
        /// If an SOS controller name is not specified, the controller name is taken from GAP's Hardware setup PLC Settings tab.
        /// </summary>
        public Result StartMonitoring_SOS(string controlName)
        {
            // An empty or missing controlName makes the tool take the controller from its hardware
            // setup.
            return Invoke(apiClient => apiClient.StartMonitoring_SOSAsync(controlName).Result, Result);
        }

        /// <summary>
        /// Starts monitoring GAP with an IP address corresponding to a Servlink controller. An example of an IP address string includes: '10.52.0.101'.
        /// </summary>
        public Result StartMonitoring_Servlink(string ip)
        {
            return Invoke(apiClient => apiClient.StartMonitoring_ServlinkAsync(ip).Result, Result);
        }

        /// <summary>
        /// Starts monitoring of the GAP project that is online to the left or right CPU of a redundant Servlink controller on the network.
        /// </summary>
        public Result StartMonitoring_ServlinkRedundant(string leftIP, string rightIP, RedundantCPULabel leftRight)
        {
            // leftRight picks which CPU of the redundant pair to monitor.
            return Invoke(apiClient => apiClient.StartMonitoring_ServlinkRedundantAsync(leftIP, rightIP, leftRight).Result, Result);
        }

        /// <summary>
        /// Stops monitoring GAP.
        /// </summary>
        public Result StopMonitoring()
        {
            return Invoke(apiClient => apiClient.StopMonitoringAsync().Result, Result);
        }

        /// <summary>
        /// Returns a container of container of string values that represents the project or module lines from (*.fpl) export file.
        /// Project/module lines start with "PROJ/MODULE".
        /// </summary>
        public PublicationsResult GetModulePublications(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModulePublicationsAsync(moduleName).Result, PublicationsResult);
        }

        /// <summary>
        /// Returns true if the current module has been published. Modules can still be added after the project has been published.
        /// </summary>
        public BooleanResult IsModulePublished(string moduleName)
        {
            return Invoke(apiClient => apiClient.IsModulePublishedAsync(moduleName).Result, BooleanResult);
        }

        public BooleanResult HasModuleBeenPublished(string moduleName)
        {
            return Invoke(apiClient => apiClient.HasModuleBeenPublishedAsync(moduleName).Result, BooleanResult);
        }

        /// <summary>
        /// Returns publish status string as displayed on the edit Module dialog under the Publication tab page. The argument discardChangeLogOnFirstPublish, is an option that discards
        /// the EDIT lines (change log entries) once the project has been first published (resets version number to 1.0).
        /// </summary>
        public StringResult PublishModule(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            return Invoke(apiClient => apiClient.PublishModuleAsync(moduleName, revision, approval, description, discardChangeLogOnFirstPublish).Result, StringResult);
        }

        public Result UnPublishModule(string moduleName)
        {
            return Invoke(apiClient => apiClient.UnPublishModuleAsync(moduleName).Result, Result);
        }

        /// <summary>
        /// Returns the module change log. This method returns a list of the module-wide events that have been logged in the fml module saved file.
        /// </summary>
        public StringResult GetModuleChangeLog(string moduleName)
        {
            // Returns one string, unlike GetProjectChangeLog, which returns an array.
            return Invoke(apiClient => apiClient.GetModuleChangeLogAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Returns the input external reference list in the current module. For a closed project the project is checked and the input stored in the project is returned if it exists.
        /// </summary>
        public StringArrayResult GetModuleInputReferences(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleInputReferencesAsync(moduleName).Result, StringArrayResult);
        }

        /// <summary>
        /// This method calculates the output list from the external reference list in all currently open modules.
        /// </summary>
        public StringArrayResult GetModuleOutputReferences(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleOutputReferencesAsync(moduleName).Result, StringArrayResult);
        }

        /// <summary>
        /// If the project has been compiled for IsolatedIO projects this method returns a list of inputs using default reference input values.
        /// </summary>
        public StringArrayResult GetModuleDefaultedReferenceInputpoints(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleDefaultedReferenceInputpointsAsync(moduleName).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns a container containing module level properties.
        /// </summary>
        public ModulePropertiesResult GetModuleProperties(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModulePropertiesAsync(moduleName).Result, ModulePropertiesResult);
        }

        /// <summary>
        /// Returns the number of sheets the specified module contains.
        /// A container with this number and a status success will be returned upon successful operation.
        /// If module is not found, an error will be posted, and a container with number of sheets -1 and a status
        /// of failure will be returned.
        /// </summary>
        public IntegerResult GetNumSheets(string moduleName)
        {
            // A missing module gives -1 with a failure status, so check the code before using the
            // count.
            return Invoke(apiClient => apiClient.GetNumSheetsAsync(moduleName).Result, IntegerResult);
        }

        /// <summary>
        /// Returns the size name for the module coversheet as specified in the Module Properties CDR tab dialog box. The size name examples include: A, B, C, D, E.
        /// </summary>
        public StringResult GetModuleCoverSheetSize(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCoverSheetSizeAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the size name for the module coversheet as specified.
        /// </summary>
        public Result SetModuleCoverSheetSize(string moduleName, string sizeName)
        {
            return Invoke(apiClient => apiClient.SetModuleCoverSheetSizeAsync(moduleName, sizeName).Result, Result);
        }

        /// <summary>
        /// Returns the title for the module coversheet as specified in the Module Properties CDR tab dialog box. Normally this is the module file base name (as displayed in Title bar) and would show
        /// up in lower right area of the coversheet.
        /// </summary>
        public StringResult GetModuleTitle(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleTitleAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the title for the module coversheet as specified.
        /// </summary>
        public Result SetModuleTitle(string moduleName, string title)
        {
            return Invoke(apiClient => apiClient.SetModuleTitleAsync(moduleName, title).Result, Result);
        }

        /// <summary>
        /// Returns the company name for the module coversheet as specified in the Module Properties CDR tab dialog box.
        /// </summary>
        public StringResult GetModuleCompanyName(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCompanyNameAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the company name for the module coversheet as specified.
        /// </summary>
        public Result SetModuleCompanyName(string moduleName, string companyName)
        {
            return Invoke(apiClient => apiClient.SetModuleCompanyNameAsync(moduleName, companyName).Result, Result);
        }

        public StringResult GetModuleCompanyInfo(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCompanyInfoAsync(moduleName).Result, StringResult);
        }

        public Result SetModuleCompanyInfo(string moduleName, string companyInfo)
        {
            return Invoke(apiClient => apiClient.SetModuleCompanyInfoAsync(moduleName, companyInfo).Result, Result);
        }

        public StringResult GetModuleProjectNumber(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleProjectNumberAsync(moduleName).Result, StringResult);
        }

        public Result SetModuleProjectNumber(string moduleName, string projectNumber)
        {
            return Invoke(apiClient => apiClient.SetModuleProjectNumberAsync(moduleName, projectNumber).Result, Result);
        }

        public StringResult GetModuleItemNumber(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleItemNumberAsync(moduleName).Result, StringResult);
        }

        public Result SetModuleItemNumber(string moduleName, string itemNumber)
        {
            return Invoke(apiClient => apiClient.SetModuleItemNumberAsync(moduleName, itemNumber).Result, Result);
        }

        public StringResult GetModuleCodeIdentNo(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCodeIdentNoAsync(moduleName).Result, StringResult);
        }

        public Result SetModuleCodeIdentNo(string moduleName, string codeIdentNo)
        {
            return Invoke(apiClient => apiClient.SetModuleCodeIdentNoAsync(moduleName, codeIdentNo).Result, Result);
        }

        /// <summary>
        /// Returns the comment string for the overall module which would appear in the module properties dialog box.
        /// </summary>
        public StringResult GetModuleComments(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCommentsAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the comment string for the overall module coversheet as specified.
        /// </summary>
        public Result SetModuleComments(string moduleName, string comments)
        {
            return Invoke(apiClient => apiClient.SetModuleCommentsAsync(moduleName, comments).Result, Result);
        }

        /// <summary>
        /// Returns the comment string regarding the approval state of the current module.
        /// The message is freely configurable via the APPROVAL special label text dialog, accessible from the CDR Properties Tab of Module Properties.
        /// </summary>
        public StringResult GetModuleCoverSheetNotice(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleCoverSheetNoticeAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the comment string regarding the approval state of the current module.
        /// </summary>
        public Result SetModuleCoverSheetNotice(string moduleName, string coverSheetNotice)
        {
            return Invoke(apiClient => apiClient.SetModuleCoverSheetNoticeAsync(moduleName, coverSheetNotice).Result, Result);
        }

        /// <summary>
        /// Returns a string containg the contents of the module attribute: Module -> Properties -> CDR -> Sheet Notice Text.
        /// Each line in the returned string is separated by a carriage return and linefeed.
        /// </summary>
        public StringResult GetModuleSheetNotice(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleSheetNoticeAsync(moduleName).Result, StringResult);
        }

        /// <summary>
        /// Sets the contents of the module attribute: Module -> Properties -> CDR -> Sheet Notice Text.
        /// The input string is formatted so that each sheet notice text line is separated by a carriage return and linefeed.
        /// </summary>
        public Result SetModuleSheetNotice(string moduleName, string sheetNotice)
        {
            // Separate lines with carriage return and line feed; other separators are passed
            // through as typed.
            return Invoke(apiClient => apiClient.SetModuleSheetNoticeAsync(moduleName, sheetNotice).Result, Result);
        }

        public Result InsertSheet(string moduleName, int sheetNumber, string sizeName, string sheetCategory, string sheetDescription)
        {
            return Invoke(apiClient => apiClient.InsertSheetAsync(moduleName, sheetNumber, sizeName, sheetCategory, sheetDescription).Result, Result);
        }

        /// <summary>
        /// Deletes the sheet and its blocks from the specified module.
        /// </summary>
        public Result DeleteSheet(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.DeleteSheetAsync(moduleName, sheetNumber).Result, Result);
        }

        /// <summary>
        /// Deletes the specified range of sheets and their blocks from the specified module. Note 'count' argument indicates how many sheets to delete.
        /// </summary>
        public Result DeleteSheetRange(string moduleName, int startSheetNumber, int count)
        {
            // count is the number of sheets, not the last sheet number: start 4, count 2 deletes
            // sheets 4 and 5.
            return Invoke(apiClient => apiClient.DeleteSheetRangeAsync(moduleName, startSheetNumber, count).Result, Result);
        }

        /// <summary>
        /// Changes the specified module sheet numbers to the new sheet numbers.
        /// </summary>
        public Result SetSheetNumbers(string moduleName, int[] newSheetNumbers)
        {
            // newSheetNumbers is forwarded unchecked; the tool validates length and duplicates.
            return Invoke(apiClient => apiClient.SetSheetNumbersAsync(moduleName, newSheetNumbers).Result, Result);
        }

        /// <summary>
        /// Moves the specified module sheet into a new location.
        /// Note if the same number is input for both source and destination, the method returns success on doing nothing.
        /// </summary>
        public Result MoveSheet(string moduleName, int sourceSheetNumber, int destinationSheetNumber)
        {
            // Equal source and destination returns success and changes nothing.
            return Invoke(apiClient => apiClient.MoveSheetAsync(moduleName, sourceSheetNumber, destinationSheetNumber).Result, Result);
        }

        /// <summary>
        /// Returns a container containing sheet level properties.
        /// </summary>
        public SheetPropertiesResult GetSheetProperties(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetPropertiesAsync(moduleName, sheetNumber).Result, SheetPropertiesResult);
        }

        /// <summary>
        /// Returns the changelog associated with a sheet as a string.
        /// </summary>
        public StringResult GetSheetChangeLog(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetChangeLogAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Returns the sheet category string.
        /// </summary>
        public StringResult GetSheetCategory(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetCategoryAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Sets the sheet category string.
        /// </summary>
        public Result SetSheetCategory(string moduleName, int sheetNumber, string category)
        {
            return Invoke(apiClient => apiClient.SetSheetCategoryAsync(moduleName, sheetNumber, category).Result, Result);
        }

        /// <summary>
        /// Returns the sheet description string.
        /// </summary>
        public StringResult GetSheetDescription(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetDescriptionAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Sets the sheet description string.
        /// </summary>
        public Result SetSheetDescription(string moduleName, int sheetNumber, string description)
        {
            return Invoke(apiClient => apiClient.SetSheetDescriptionAsync(moduleName, sheetNumber, description).Result, Result);
        }

        /// <summary>
        /// Returns the long sheet description string.
        /// Each line in the long description is separated with a carriage return and line feed.
        /// </summary>
        public StringResult GetSheetLongDescription(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetLongDescriptionAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Sets the long sheet description string.
        /// Lines in the description are to be separated with a carriage return and line feed.
        /// </summary>
        public Result SetSheetLongDescription(string moduleName, int sheetNumber, string description)
        {
            return Invoke(apiClient => apiClient.SetSheetLongDescriptionAsync(moduleName, sheetNumber, description).Result, Result);
        }

        /// <summary>
        /// Returns the comments associated with the sheet as a string. Each line in the sheet comments is separated with a carriage return and line feed.
        /// </summary>
        public StringResult GetSheetComments(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetCommentsAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Sets the comments associated with the sheet as a string. Each line in the sheet comments is separated with a carriage return and line feed.
        /// </summary>
        public Result SetSheetComments(string moduleName, int sheetNumber, string comments)
        {
            return Invoke(apiClient => apiClient.SetSheetCommentsAsync(moduleName, sheetNumber, comments).Result, Result);
        }

        /// <summary>
        /// Returns the size name of the sheet being examined.
        /// </summary>
        public StringResult GetSheetSize(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetSizeAsync(moduleName, sheetNumber).Result, StringResult);
        }

        /// <summary>
        /// Changes the size of the sheet by specifying a size name.
        /// </summary>
        public Result SetSheetSize(string moduleName, int sheetNumber, string sizeName)
        {
            return Invoke(apiClient => apiClient.SetSheetSizeAsync(moduleName, sheetNumber, sizeName).Result, Result);
        }

        /// <summary>
        /// Returns true if Relogic logic sheet viewing (not editing) is allowed while the Module is locked.
        /// </summary>
        public BooleanResult GetSheetAllowViewWhenLocked(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetSheetAllowViewWhenLockedAsync(moduleName, sheetNumber).Result, BooleanResult);
        }

        /// <summary>
        /// Sets whether Relogic logic sheet viewing (not editing) is allowed while the Module is locked.
        /// </summary>
        public Result SetSheetAllowViewWhenLocked(string moduleName, int sheetNumber, bool allowView)
        {
            return Invoke(apiClient => apiClient.SetSheetAllowViewWhenLockedAsync(moduleName, sheetNumber, allowView).Result, Result);
        }

        // Module - Parameterization methods

        /// <summary>
        /// Returns a container of container of string values that represents the module parameterization export file information.
        /// Parameterization lines being with "PZ B" for building LM modules.
        /// LM NON AS Block lines begin with "PARAMETERIZATIONDATA".
        /// Lines begin with "PARAMETERIZATIONGROUPDATA" for building LM's (for special class NON AS Blocks).
        /// For OLC modules, the "PZ B" line is "PZ"; NON AS Block lines begin with "CDATA"; and NON AS Meta Group initialization lines begin with "GI_C".
        /// </summary>
        public PublicationsResult GetModuleParameterizationPublications(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleParameterizationPublicationsAsync(moduleName).Result, PublicationsResult);
        }

        /// <summary>
        /// Returns true if the current module parameterization has been published. Blocks can still be added after the module parameterization has been published.
        /// </summary>
        public BooleanResult IsModuleParameterizationPublished(string moduleName)
        {
            return Invoke(apiClient => apiClient.IsModuleParameterizationPublishedAsync(moduleName).Result, BooleanResult);
        }

        public BooleanResult HasModuleParameterizationBeenPublished(string moduleName)
        {
            return Invoke(apiClient => apiClient.HasModuleParameterizationBeenPublishedAsync(moduleName).Result, BooleanResult);
        }

        /// <summary>
        /// Returns module parameterization publish status string as displayed on the edit Module dialog under the Publication tab page. The argument discardChangeLogOnFirstPublish, is an option that discards
        /// the EDIT lines (change log entries) once the project has been first published (resets version number to 1.0).
        /// </summary>
        public StringResult PublishModuleParameterization(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            return Invoke(apiClient => apiClient.PublishModuleParameterizationAsync(moduleName, revision, approval, description, discardChangeLogOnFirstPublish).Result, StringResult);
        }

        public Result UnPublishModuleParameterization(string moduleName)
        {
            return Invoke(apiClient => apiClient.UnPublishModuleParameterizationAsync(moduleName).Result, Result);
        }

        public StringResult GetModuleParameterizationChangeLog(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetModuleParameterizationChangeLogAsync(moduleName).Result, StringResult);
        }

        // BlockMethods

        /// <summary>
        /// Returns the block names for the currently opened project.
        /// </summary>
        public StringArrayResult GetBlockNames()
        {
            return Invoke(apiClient => apiClient.GetBlockNamesAsync().Result, StringArrayResult);
        }

        /// <summary>
        /// Returns the block names for the specified module.
        /// </summary>
        public StringArrayResult GetBlockNamesForModule(string moduleName)
        {
            return Invoke(apiClient => apiClient.GetBlockNamesForModuleAsync(moduleName).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns the block names for the specified sheet.
        /// </summary>
        public StringArrayResult GetBlockNamesForSheet(string moduleName, int sheetNumber)
        {
            return Invoke(apiClient => apiClient.GetBlockNamesForSheetAsync(moduleName, sheetNumber).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns all of the input field names that are part of the specified block.
        /// </summary>
        public StringArrayResult GetBlockInputFields(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockInputFieldsAsync(blockName).Result, StringArrayResult);
        }

        /// <summary>
        /// Returns all of the output field names that are part of the specified block.
        /// </summary>
        public StringArrayResult GetBlockOutputFields(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockOutputFieldsAsync(blockName).Result, StringArrayResult);
        }

        public BlockPropertiesResult GetBlockProperties(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockPropertiesAsync(blockName).Result, BlockPropertiesResult);
        }

        public FieldPropertiesResult GetFieldProperties(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.GetFieldPropertiesAsync(fullFieldName).Result, FieldPropertiesResult);
        }

        public StringResult GetBlockName(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.GetBlockNameAsync(fullFieldName).Result, StringResult);
        }

        /// <summary>
        /// This method returns a string array of block input values, formatted as "Fieldname: value".
        /// </summary>
        public StringArrayResult GetBlockInputValues(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockInputValuesAsync(blockName).Result, StringArrayResult);
        }

        public ErrorResult GetBlockErrors(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockErrorsAsync(blockName).Result, ErrorResult);
        }

        public ErrorResult GetFieldErrors(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.GetFieldErrorsAsync(fullFieldName).Result, ErrorResult);
        }

        public BooleanResult IsInputField(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.IsInputFieldAsync(fullFieldName).Result, BooleanResult);
        }

        public BooleanResult IsReferencingField(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.IsReferencingFieldAsync(fullInputFieldName).Result, BooleanResult);
        }

        public StringResult GetReferencedFieldName(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.GetReferencedFieldNameAsync(fullInputFieldName).Result, StringResult);
        }

        public IntegerResult GetNumReferencingInputFields(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.GetNumReferencingInputFieldsAsync(fullFieldName).Result, IntegerResult);
        }

        /// <summary>
        /// Return list of referencing input fields.
        /// Note that this is the opposite of GetReferencedFieldName.
        /// </summary>
        public StringArrayResult GetReferencingInputFieldNames(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.GetReferencingInputFieldNamesAsync(fullFieldName).Result, StringArrayResult);
        }

        public StringArrayResult GetBlockInputReferences(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockInputReferencesAsync(blockName).Result, StringArrayResult);
        }

        public StringArrayResult GetBlockOutputReferences(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockOutputReferencesAsync(blockName).Result, StringArrayResult);
        }

        public StringArrayResult GetUnresolvedInputs()
        {
            return Invoke(apiClient => apiClient.GetUnresolvedInputsAsync().Result, StringArrayResult);
        }

        public StringResult GetRategroup(string blockName)
        {
            return Invoke(apiClient => apiClient.GetRategroupAsync(blockName).Result, StringResult);
        }

        public Result SetRategroup(string blockName, string value)
        {
            return Invoke(apiClient => apiClient.SetRategroupAsync(blockName, value).Result, Result);
        }

        public BooleanResult GetDisallowConstant(string blockName)
        {
            return Invoke(apiClient => apiClient.GetDisallowConstantAsync(blockName).Result, BooleanResult);
        }

        public Result SetDisallowConstant(string blockName, bool disallow)
        {
            return Invoke(apiClient => apiClient.SetDisallowConstantAsync(blockName, disallow).Result, Result);
        }

        public BooleanResult GetDisallowTunable(string blockName)
        {
            return Invoke(apiClient => apiClient.GetDisallowTunableAsync(blockName).Result, BooleanResult);
        }

        public Result SetDisallowTunable(string blockName, bool disallow)
        {
            return Invoke(apiClient => apiClient.SetDisallowTunableAsync(blockName, disallow).Result, Result);
        }

        public BooleanResult GetDisallowReference(string blockName)
        {
            return Invoke(apiClient => apiClient.GetDisallowReferenceAsync(blockName).Result, BooleanResult);
        }

        public Result SetDisallowReference(string blockName, bool disallow)
        {
            return Invoke(apiClient => apiClient.SetDisallowReferenceAsync(blockName, disallow).Result, Result);
        }

        public StringResult GetLiteralValues(string blockName)
        {
            return Invoke(apiClient => apiClient.GetLiteralValuesAsync(blockName).Result, StringResult);
        }

        public Result SetLiteralValues(string blockName, string values)
        {
            return Invoke(apiClient => apiClient.SetLiteralValuesAsync(blockName, values).Result, Result);
        }

        public StringResult GetLowUserLimit(string blockName)
        {
            return Invoke(apiClient => apiClient.GetLowUserLimitAsync(blockName).Result, StringResult);
        }

        public Result SetLowUserLimit(string blockName, string value)
        {
            return Invoke(apiClient => apiClient.SetLowUserLimitAsync(blockName, value).Result, Result);
        }

        public StringResult GetHighUserLimit(string blockName)
        {
            return Invoke(apiClient => apiClient.GetHighUserLimitAsync(blockName).Result, StringResult);
        }

        public Result SetHighUserLimit(string blockName, string value)
        {
            return Invoke(apiClient => apiClient.SetHighUserLimitAsync(blockName, value).Result, Result);
        }

        public StringResult GetUserDefaultValue(string blockName)
        {
            return Invoke(apiClient => apiClient.GetUserDefaultValueAsync(blockName).Result, StringResult);
        }

        public Result SetUserDefaultValue(string blockName, string value)
        {
            return Invoke(apiClient => apiClient.SetUserDefaultValueAsync(blockName, value).Result, Result);
        }

        public StringResult GetExpectedReferenceValue(string blockName)
        {
            return Invoke(apiClient => apiClient.GetExpectedReferenceValueAsync(blockName).Result, StringResult);
        }

        public Result SetExpectedReferenceValue(string blockName, string value)
        {
            return Invoke(apiClient => apiClient.SetExpectedReferenceValueAsync(blockName, value).Result, Result);
        }

        public BooleanResult GetInputParameterizationDisabled(string blockName)
        {
            return Invoke(apiClient => apiClient.GetInputParameterizationDisabledAsync(blockName).Result, BooleanResult);
        }

        public Result SetInputParameterizationDisabled(string blockName, bool value)
        {
            return Invoke(apiClient => apiClient.SetInputParameterizationDisabledAsync(blockName, value).Result, Result);
        }

        public BoundsResult GetBlockBounds(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockBoundsAsync(blockName).Result, BoundsResult);
        }

        public BoundsResult SetBlockLocation(string blockName, int x, int y)
        {
            // Returns the block's bounds after the move, so callers need not query again.
            return Invoke(apiClient => apiClient.SetBlockLocationAsync(blockName, x, y).Result, BoundsResult);
        }

        public StringResult GetBlockType(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockTypeAsync(blockName).Result, StringResult);
        }

        public StringResult GetUniqueBlockType(string blockName)
        {
            return Invoke(apiClient => apiClient.GetUniqueBlockTypeAsync(blockName).Result, StringResult);
        }

        public BooleanResult IsUserBlock(string blockName)
        {
            return Invoke(apiClient => apiClient.IsUserBlockAsync(blockName).Result, BooleanResult);
        }

        public BooleanResult IsCUserBlock(string blockName)
        {
            return Invoke(apiClient => apiClient.IsCUserBlockAsync(blockName).Result, BooleanResult);
        }

        public StringResult GetBlockDescription(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockDescriptionAsync(blockName).Result, StringResult);
        }

        public Result SetBlockDescription(string blockName, string description)
        {
            return Invoke(apiClient => apiClient.SetBlockDescriptionAsync(blockName, description).Result, Result);
        }

        public StringResult GetBlockGroup(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockGroupAsync(blockName).Result, StringResult);
        }

        public Result SetBlockGroup(string blockName, string group)
        {
            return Invoke(apiClient => apiClient.SetBlockGroupAsync(blockName, group).Result, Result);
        }

        public StringResult GetBlockUsage(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockUsageAsync(blockName).Result, StringResult);
        }

        public Result SetBlockUsage(string blockName, string usage)
        {
            return Invoke(apiClient => apiClient.SetBlockUsageAsync(blockName, usage).Result, Result);
        }

        public StringResult GetBlockUnits(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockUnitsAsync(blockName).Result, StringResult);
        }

        public Result SetBlockUnits(string blockName, string units)
        {
            return Invoke(apiClient => apiClient.SetBlockUnitsAsync(blockName, units).Result, Result);
        }

        public StringResult GetBlockDocumentationStyle(string blockName)
        {
            return Invoke(apiClient => apiClient.GetBlockDocumentationStyleAsync(blockName).Result, StringResult);
        }

        public Result SetBlockDocumentationStyle(string blockName, string style)
        {
            return Invoke(apiClient => apiClient.SetBlockDocumentationStyleAsync(blockName, style).Result, Result);
        }

        public BooleanResult IsBlockDescriptionShown(string blockName)
        {
            return Invoke(apiClient => apiClient.IsBlockDescriptionShownAsync(blockName).Result, BooleanResult);
        }

        public Result ShowBlockDescription(string blockName, bool show)
        {
            return Invoke(apiClient => apiClient.ShowBlockDescriptionAsync(blockName, show).Result, Result);
        }

        public BooleanResult IsBlockGroupShown(string blockName)
        {
            return Invoke(apiClient => apiClient.IsBlockGroupShownAsync(blockName).Result, BooleanResult);
        }

        public Result ShowBlockGroup(string blockName, bool show)
        {
            return Invoke(apiClient => apiClient.ShowBlockGroupAsync(blockName, show).Result, Result);
        }

        public BooleanResult IsBlockUsageShown(string blockName)
        {
            return Invoke(apiClient => apiClient.IsBlockUsageShownAsync(blockName).Result, BooleanResult);
        }

        public Result ShowBlockUsage(string blockName, bool show)
        {
            return Invoke(apiClient => apiClient.ShowBlockUsageAsync(blockName, show).Result, Result);
        }

        public BooleanResult IsBlockUnitsShown(string blockName)
        {
            return Invoke(apiClient => apiClient.IsBlockUnitsShownAsync(blockName).Result, BooleanResult);
        }

        public Result ShowBlockUnits(string blockName, bool show)
        {
            return Invoke(apiClient => apiClient.ShowBlockUnitsAsync(blockName, show).Result, Result);
        }

        public BooleanResult GetSuppressInputEncapsulationWarnings(string blockName)
        {
            return Invoke(apiClient => apiClient.GetSuppressInputEncapsulationWarningsAsync(blockName).Result, BooleanResult);
        }

        public Result SetSuppressInputEncapsulationWarnings(string blockName, bool value)
        {
            return Invoke(apiClient => apiClient.SetSuppressInputEncapsulationWarningsAsync(blockName, value).Result, Result);
        }

        public BooleanResult GetSuppressOutputEncapsulationWarnings(string blockName)
        {
            return Invoke(apiClient => apiClient.GetSuppressOutputEncapsulationWarningsAsync(blockName).Result, BooleanResult);
        }

        public Result SetSuppressOutputEncapsulationWarnings(string blockName, bool value)
        {
            return Invoke(apiClient => apiClient.SetSuppressOutputEncapsulationWarningsAsync(blockName, value).Result, Result);
        }

        public BooleanResult IsSpecialShape(string blockName)
        {
            return Invoke(apiClient => apiClient.IsSpecialShapeAsync(blockName).Result, BooleanResult);
        }

        public Result SetSpecialShape(string blockName, bool special)
        {
            return Invoke(apiClient => apiClient.SetSpecialShapeAsync(blockName, special).Result, Result);
        }

        public BooleanResult SupportsMinimumWidth(string blockName)
        {
            return Invoke(apiClient => apiClient.SupportsMinimumWidthAsync(blockName).Result, BooleanResult);
        }

        public IntegerResult GetMinimumWidth(string blockName)
        {
            return Invoke(apiClient => apiClient.GetMinimumWidthAsync(blockName).Result, IntegerResult);
        }

        public IntegerResult GetWidth(string blockName)
        {
            return Invoke(apiClient => apiClient.GetWidthAsync(blockName).Result, IntegerResult);
        }

        public Result SetMinimumWidth(string blockName, int value)
        {
            return Invoke(apiClient => apiClient.SetMinimumWidthAsync(blockName, value).Result, Result);
        }

        /// <summary>
        /// This method creates the block at the x and y location in the module.
        /// This method creates all blocks that are createable from the GAP Insert menu. If block type doesn't exist in the project a
        /// failure result is returned.
        /// Note that in-line x, y coordinates have been amended to match Chipstest, x, y values which are multiplied by 120. For
        /// example, the second block on a sheet would be placed at x value 120.
        /// </summary>
        public Result CreateBlock(string blockType, string blockName, string moduleName, int sheetNumber, int x, int y)
        {
            // Per the note above, x and y are in units of 120 per block slot; the tool fails if
            // blockType is not in the project.
            return Invoke(apiClient => apiClient.CreateBlockAsync(blockType, blockName, moduleName, sheetNumber, x, y).Result, Result);
        }

        public Result RenameBlock(string blockName, string newBlockName)
        {
            return Invoke(apiClient => apiClient.RenameBlockAsync(blockName, newBlockName).Result, Result);
        }

        public Result DeleteBlock(string blockName)
        {
            return Invoke(apiClient => apiClient.DeleteBlockAsync(blockName).Result, Result);
        }

        /// <summary>
        /// This method converts the specified standard or user defined block into a different standard user defined block.
        /// New block will take on the name of the converted block; old block will be renamed with the old block type name,
        /// followed by an underscore character, followed by the old block's name.
        /// If no prior block is found with the new name, the new block name will appear in the logic sheet.
        /// If a prior block is found with the new name, the new block name will be incremented as are any new blocks created in the logic sheet environment.
        /// Note - some attributes may not be converted over - only those mapping to the same names between each block type.
        /// </summary>
        public Result ConvertBlock(string blockName, string newBlockType, string conversionMappingFileName)
        {
            // The converted block keeps the name; the old block is renamed type_name, which can
            // collide and be incremented.
            return Invoke(apiClient => apiClient.ConvertBlockAsync(blockName, newBlockType, conversionMappingFileName).Result, Result);
        }

        /// <summary>
        /// This method unlocks an OLC block for editing by the user. If the block cannot be unlocked the GAP result code 'failure' is returned.
        /// </summary>
        public Result OLCUnlockBlock(string blockName)
        {
            return Invoke(apiClient => apiClient.OLCUnlockBlockAsync(blockName).Result, Result);
        }

        /// <summary>
        /// This method toggles GAP (Relogic) into OLC mode. Does not throw error if already in mode consistent with input argument.
        /// On success a GAP success Result is returned; on failure a GAP failure Result is returned.
        /// </summary>
        public Result SetOLCMode(bool on)
        {
            return Invoke(apiClient => apiClient.SetOLCModeAsync(on).Result, Result);
        }

        // RepeatGroup methods

        /// <summary>
        /// Returns the minimum repeat count of the specified repeat group in the specified block.
        /// This method returns the minimum repeat count for the specified block and repeat group, as defined in GAP.ctl.
        /// If repeat group does not exist in specified block, a negative value is returned.
        /// If a block not exist in the project, a 0 value is returned.
        /// </summary>
        public IntegerResult GetMinRepeats(string blockType, string repeatGroupName)
        {
            // A negative value means the repeat group is missing, and 0 means the block is
            // missing. Both can look like a valid count.
            return Invoke(apiClient => apiClient.GetMinRepeatsAsync(blockType, repeatGroupName).Result, IntegerResult);
        }

        /// <summary>
        /// Returns the maximum repeat count of the specified repeat group in the specified block.
        /// This method returns the maximum repeat count for the specified block and repeat group, as defined in GAP.ctl.
        /// If repeat group does not exist in specified block, a negative value is returned.
        /// If a block not exist in the project, a 0 value is returned.
        /// </summary>
        public IntegerResult GetMaxRepeats(string blockType, string repeatGroupName)
        {
            // Same sentinels as GetMinRepeats: negative for a missing group, 0 for a missing
            // block.
            return Invoke(apiClient => apiClient.GetMaxRepeatsAsync(blockType, repeatGroupName).Result, IntegerResult);
        }

        public IntegerResult GetNumRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber)
        {
            return Invoke(apiClient => apiClient.GetNumRepeatsAsync(blockName, repeatGroupName, repeatGroupRepeatNumber).Result, IntegerResult);
        }

        public Result InsertRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int insertRepeatNumber, int insertCount, bool forceHidden)
        {
            // The arguments are passed in the tool's order: group instance, insertion point,
            // count, then hidden flag.
            return Invoke(apiClient => apiClient.InsertRepeatsAsync(blockName, repeatGroupName, repeatGroupRepeatNumber,
                insertRepeatNumber, insertCount, forceHidden).Result, Result);
        }

        public Result DeleteRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int deleteRepeatNumber, int deleteCount)
        {
            return Invoke(apiClient => apiClient.DeleteRepeatsAsync(blockName, repeatGroupName, repeatGroupRepeatNumber,
                deleteRepeatNumber, deleteCount).Result, Result);
        }

        /// <summary>
        /// Returns whether block input/output fields are shown or hidden on logic sheet. Note this method will throw an error if the field is not defined in the GAP.ctl file.
        /// </summary>
        public BooleanResult IsFieldShown(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.IsFieldShownAsync(fullFieldName).Result, BooleanResult);
        }

        /// <summary>
        /// Shows/hides block input/output fields. Note this method will throw an error if the field is not defined in the GAP.ctl file.
        /// </summary>
        public Result ShowField(string fullFieldName, bool show)
        {
            return Invoke(apiClient => apiClient.ShowFieldAsync(fullFieldName, show).Result, Result);
        }

        /// <summary>
        /// Returns the value of an input field. This is only relevant for input fields. Please use the GetBlockInputValues method to retrieve all input field values
        /// that are in effect for a block.
        /// Dependent object - upon success returns a container of string type.
        /// </summary>
        public InputValueResult GetInputValue(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.GetInputValueAsync(fullInputFieldName).Result, InputValueResult);
        }

        /// <summary>
        /// Sets the value for the specified input field. The enumerated list of choices are literalized with a "|" (vertical bar) delimiter.
        /// Do not include a leading or trailing vertical bar literal.
        /// </summary>
        public Result SetInputValue(string fullInputFieldName, string value)
        {
            // Separate choices with "|" and no leading or trailing bar. For example, "A|B|C" is
            // accepted and "|A|B|" is not.
            return Invoke(apiClient => apiClient.SetInputValueAsync(fullInputFieldName, value).Result, Result);
        }

        /// <summary>
        /// Returns whether the input is drawn with an invert bubble.
        /// Note an error is returned if inputfield is does not belong to a block or if the input is not boolean type.
        /// </summary>
        public BooleanResult HasInvertBubble(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.HasInvertBubbleAsync(fullInputFieldName).Result, BooleanResult);
        }

        /// <summary>
        /// Sets whether the specified boolean input is drawn with an invert bubble.
        /// </summary>
        public Result SetInvertBubble(string fullInputFieldName, bool set)
        {
            return Invoke(apiClient => apiClient.SetInvertBubbleAsync(fullInputFieldName, set).Result, Result);
        }

        /// <summary>
        /// Creates a link from an output to an input.
        /// If input is a reference, it first removes the old reference before creating the new link.
        /// No action is taken if the specified link is the same as any existing input reference or link.
        /// </summary>
        public Result CreateLink(string fullOutputFieldName, string fullInputFieldName)
        {
            // An existing reference on the input is removed first; an identical existing link is
            // left and reported as no action.
            return Invoke(apiClient => apiClient.CreateLinkAsync(fullOutputFieldName, fullInputFieldName).Result, Result);
        }

        /// <summary>
        /// This method returns true if an input is linked to some ouput, or if an output is linked to one or more inputs.
        /// Unconnected inputs with defaulted references are not considered linked.
        /// </summary>
        public BooleanResult IsConnectedByLink(string fullFieldName)
        {
            return Invoke(apiClient => apiClient.IsConnectedByLinkAsync(fullFieldName).Result, BooleanResult);
        }

        /// <summary>
        /// Changes this link into a reference.
        /// The input field ends up referring to the name of the module and blockname of the block that is referenced.
        /// </summary>
        public Result ChangeLinkIntoReference(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.ChangeLinkIntoReferenceAsync(fullInputFieldName).Result, Result);
        }

        /// <summary>
        /// Returns true if the specified reference can be changed into a link.
        /// </summary>
        public BooleanResult CanBeChangedIntoLink(string fullInputFieldName)
        {
            return Invoke(apiClient => apiClient.CanBeChangedIntoLinkAsync(fullInputFieldName).Result, BooleanResult);
        }

        /// <summary>
        /// Changes the reference of an input into a link.
        /// If the input isn't referenced, or the reference isn't valid, then no action is taken.
        /// Note that this function only works on input fields belonging to blocks, not states or declarations.
        /// </summary>
        public Result ChangeReferenceIntoLink(string fullInputFieldName)
        {
            // An unreferenced input or invalid reference causes no change; only block inputs are
            // handled.
            return Invoke(apiClient => apiClient.ChangeReferenceIntoLinkAsync(fullInputFieldName).Result, Result);
        }

        // Undo System API Methods

        /// <summary>
        /// Returns the number of actions that have been recorded in the undo system.
        /// </summary>
        public IntegerResult UndoCount()
        {
            return Invoke(apiClient => apiClient.UndoCountAsync().Result, IntegerResult);
        }

        /// <summary>
        /// Undoes the most recent edit action.
        /// </summary>
        public Result Undo()
        {
            // Undo covers edits made through this API as well, so it can reverse scripted changes.
            return Invoke(apiClient => apiClient.UndoAsync().Result, Result);
        }

        /// <summary>
        /// Returns the number of actions that have been recorded in the redo system.
        /// </summary>
        public IntegerResult RedoCount()
        {
            return Invoke(apiClient => apiClient.RedoCountAsync().Result, IntegerResult);
        }

        /// <summary>
        /// Redoes the most recent edit action.
        /// </summary>
        public Result Redo()
        {
            return Invoke(apiClient => apiClient.RedoAsync().Result, Result);
        }

        // ProductDefMethods

        public Result SetProductPath(string path)
        {
            // Affects where product definitions are read from for later calls, including export
            // path comparisons.
            return Invoke(apiClient => apiClient.SetProductPathAsync(path).Result, Result);
        }

        public Result SetSharedProductPath(string path)
        {
            return Invoke(apiClient => apiClient.SetSharedProductPathAsync(path).Result, Result);
        }

        public Result SetTemplatePath(string path)
        {
            return Invoke(apiClient => apiClient.SetTemplatePathAsync(path).Result, Result);
        }

        public StringArrayResult GetSupportedBlockTypes()
        {
            return Invoke(apiClient => apiClient.GetSupportedBlockTypesAsync().Result, StringArrayResult);
        }

        public StringArrayResult GetRestrictedBlockTypes()
        {
            return Invoke(apiClient => apiClient.GetRestrictedBlockTypesAsync().Result, StringArrayResult);
        }

        public StringResult GetBlockDef_MinCountLimit(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_MinCountLimitAsync(blockType).Result, StringResult);
        }

        public StringResult GetBlockDef_MaxCountLimit(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_MaxCountLimitAsync(blockType).Result, StringResult);
        }

        public StringArrayResult GetBlockDef_InputFields(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_InputFieldsAsync(blockType).Result, StringArrayResult);
        }

        public StringArrayResult GetBlockDef_OutputFields(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_OutputFieldsAsync(blockType).Result, StringArrayResult);
        }

        public StringArrayResult GetBlockDef_RepeatGroups(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_RepeatGroupsAsync(blockType).Result, StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_InputFields(string blockType, string repeatGroupName)
        {
            return Invoke(apiClient => apiClient.GetRepeatGroupDef_InputFieldsAsync(blockType, repeatGroupName).Result, StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_OutputFields(string blockType, string repeatGroupName)
        {
            return Invoke(apiClient => apiClient.GetRepeatGroupDef_OutputFieldsAsync(blockType, repeatGroupName).Result, StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_NestedRepeatGroups(string blockType, string repeatGroupName)
        {
            return Invoke(apiClient => apiClient.GetRepeatGroupDef_NestedRepeatGroupsAsync(blockType, repeatGroupName).Result, StringArrayResult);
        }

        public StringArrayResult GetBlockDef_RategroupList(string blockType)
        {
            return Invoke(apiClient => apiClient.GetBlockDef_RategroupListAsync(blockType).Result, StringArrayResult);
        }

        public StringResult GetInputFieldDef_LowValueLimit(string blockType, string fieldDefName)
        {
            return Invoke(apiClient => apiClient.GetInputFieldDef_LowValueLimitAsync(blockType, fieldDefName).Result, StringResult);
        }

        public StringResult GetInputFieldDef_HighValueLimit(string blockType, string fieldDefName)
        {
            return Invoke(apiClient => apiClient.GetInputFieldDef_HighValueLimitAsync(blockType, fieldDefName).Result, StringResult);
        }

        public StringResult GetInputFieldDef_DefaultValue(string blockType, string fieldDefName)
        {
            return Invoke(apiClient => apiClient.GetInputFieldDef_DefaultValueAsync(blockType, fieldDefName).Result, StringResult);
        }

        public StringArrayResult GetInputFieldDef_AllowedValues(string blockType, string fieldDefName)
        {
            return Invoke(apiClient => apiClient.GetInputFieldDef_AllowedValuesAsync(blockType, fieldDefName).Result, StringArrayResult);
        }
    }
}
