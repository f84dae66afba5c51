/*
 * Client for a local named-pipe server run by a GAP process: each public async method builds a
 * command object, writes it as a request and awaits a single response before returning the
 * command's Result. Create builds the client and blocks in Connect until Run, on a background
 * thread, has either opened the pipe named from the process id or given up; on failure it disposes
 * the client and returns null. Run then reads one line at a time, has CommandFactory turn each
 * line into a command, and passes it to the pending request, posting to the SynchronizationContext
 * when one was supplied. Requests go strictly one at a time: _currentRequest and _waiter hold the
 * one outstanding exchange, CommandFinished completes it, and Disconnect fails it when the pipe
 * closes, the process exits or the client is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GAPAPI
{
    public class GAPAPIClient : IDisposable
    {
        /// <summary>
        /// Thread that runs Run. Disconnect sets it to null, which is also the condition that ends
        /// Run's outer loop, and Connect assigns a new thread only after its own Disconnect has
        /// cleared the old one.
        /// </summary>
        Thread _serviceThread;
        /// <summary>
        /// Built in the constructor from the process id and used by Run as the pipe name on the
        /// local machine, so it must match the name the server side listens on.
        /// </summary>
        readonly string _pipeName;
        /// <summary>
        /// Milliseconds given to NamedPipeClientStream.Connect. If no server accepts within that
        /// time, Connect throws TimeoutException, Run ends its pass, and Create returns null.
        /// </summary>
        readonly int _connectionTimeout;
        /// <summary>
        /// Optional context where writes and response processing run. When it is null, a write runs
        /// on the caller's thread and responses are processed on the thread that read them.
        /// </summary>
        readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// The GAP process on the other end. Its Exited event leads to Dispose, and Dispose removes
        /// the handler again, so the process object stops referring to this client.
        /// </summary>
        readonly Process _process;

        /// <summary>
        /// Run creates the pipe, reader and writer together after a successful connect, and
        /// Disconnect nulls all three together. Reader and writer wrap this one stream, so
        /// disposing any of them affects the others.
        /// </summary>
        NamedPipeClientStream _clientStream;
        StreamReader _streamReader;
        StreamWriter _streamWriter;
        /// <summary>
        /// The one request awaiting a response. SendCommand sets it before the write, and
        /// CommandFinished or a failed write clears it. Run throws away parsed lines while it is
        /// null.
        /// </summary>
        CommandBase _currentRequest;
        /// <summary>
        /// Parses each incoming line into a command object. It is used only from Run's read loop,
        /// one line at a time.
        /// </summary>
        readonly CommandFactory _commandFactory = new CommandFactory();
        /// <summary>
        /// Connect blocks on this task. Run completes it once the pipe is open, or in its finally
        /// block when the attempt fails, so the wait always ends.
        /// </summary>
        TaskCompletionSource<bool> _connectionWaiter;
        /// <summary>
        /// Completion signal for the current request. CommandFinished sets it to true; a failed
        /// write, an unreadable response or Disconnect sets an exception instead. SendCommand
        /// creates a new one for each request and clears it after a successful await.
        /// </summary>
        TaskCompletionSource<bool> _waiter;

        /// <summary>
        /// Raised at the end of every Disconnect: the one at the start of Connect, Dispose, process
        /// exit, and the end of Run's connection. It runs on whichever thread called Disconnect.
        /// </summary>
        public event Action Closed;
        /// <summary>
        /// True only while a stream object exists and reports itself connected. Run's inner loop
        /// checks this before every read, and Create uses it to decide between returning the client
        /// and returning null.
        /// </summary>
        bool IsConnected => _clientStream != null && _clientStream.IsConnected;

        enum ConnectionState
        {
            Connecting = 0,
            Connected = 1,
            Disconnected = 2,
        }
        
        /// <summary>
        /// Stores the settings and subscribes to Exited, but does not connect; Create or Connect
        /// does that. Example: processId 4312 gives the pipe name GAPAPI-4312. Process.Exited is
        /// raised only when EnableRaisingEvents is true on that Process, and this constructor does
        /// not set it.
        /// </summary>
        public GAPAPIClient(Process process, int processId, int connectionTimeout, SynchronizationContext synchronizationContext)
        {
            _pipeName = $"GAPAPI-{processId}";
            _connectionTimeout = connectionTimeout;
            _synchronizationContext = synchronizationContext;
            _process = process;
            _process.Exited += ProcessExited;
        }

        /// <summary>
        /// Entry point that returns either a connected client or null. The calling thread is
        /// blocked until the connect attempt ends, up to connectionTimeout milliseconds for the
        /// pipe connect, because Connect waits synchronously on Run's signal.
        /// </summary>
        public static GAPAPIClient Create(Process process, int processId, int connectionTimeout, SynchronizationContext synchronizationContext)
        {
            var client = new GAPAPIClient(process, processId, connectionTimeout, synchronizationContext);
            // The bool that Connect returns is ignored here. IsConnected is read directly instead;
            // it is the same check Connect makes before returning.
            client.Connect();
            if (client.IsConnected)
                return client;
            
            // On failure Dispose disconnects, which raises Closed, and removes the Exited handler
            // before null goes back to the caller.
            client.Dispose();
            return null;
        }

        /// <summary>
        /// Clears any previous connection, starts Run on a new background thread and blocks until
        /// Run signals. The new waiter is created before Start, so Run's TrySetResult always
        /// reaches a live source. The return value is the connection state once that signal has
        /// arrived.
        /// </summary>
        bool Connect()
        {
            // This first Disconnect sets _serviceThread to null so that the new thread is not
            // confused with an old one. It also fails any request still pending and raises Closed,
            // even on a first connect.
            Disconnect();

            _connectionWaiter = new TaskCompletionSource<bool>();
            // As a background thread it does not keep the application alive on its own. The field
            // is assigned before Start because Run reads _serviceThread as its loop condition as
            // soon as it begins.
            _serviceThread = new Thread(Run) { Name = "NamedPipeService Run", IsBackground = true };
            _serviceThread.Start();
            // Synchronous wait. Run completes the source both after a successful connect and in
            // its finally block, so this returns after a success, a timeout or any other failure.
            _connectionWaiter.Task.Wait();
            return IsConnected;
        }

        /// <summary>
        /// Closes and releases the pipe, reader and writer, nulls the fields, fails any pending
        /// request and raises Closed. It is called from Connect, from Dispose (including via
        /// ProcessExited on a thread-pool thread) and from Run's finally. On fields that are
        /// already null it has no effect, because every access is null-conditional.
        /// </summary>
        void Disconnect()
        {
            try
            {
                if (IsConnected)
                {
                     // NamedPipeClientStream.WaitForPipeDrain is supported only on Windows, hence
                     // the platform check. It blocks until the server has read everything written;
                     // errors it throws land in the empty catch below.
                     if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) _clientStream?.WaitForPipeDrain();
                     _clientStream?.Close();
                }

                // Disposal happens even when not connected, for example when a connect attempt
                // timed out and left an unconnected stream object behind.
                _clientStream?.Dispose();
                _streamReader?.Dispose();
                _streamWriter?.Dispose();
            }
            catch (Exception)
            {

            }
            // The fields are nulled after the try block, so a Close or Dispose that throws still
            // leaves the client in the disconnected state that IsConnected reports.
            _clientStream = null;
            _streamReader = null;
            _streamWriter = null;
            // Clearing this ends Run's outer loop once its current pass finishes. Connect relies
            // on it being null before it assigns the next thread.
            _serviceThread = null;

            // A request still awaiting its response fails instead of waiting for good; with a
            // context, only after the responses already posted there.
            var waiter = _waiter;
            // The waiter is captured before posting, so the source that fails is the one pending
            // now, not one created later by a new request. TrySetException has no effect if that
            // request already completed.
            Action fail = () => waiter?.TrySetException(new IOException("The connection to GAP was closed."));
            if (_synchronizationContext != null)
                _synchronizationContext.Post(state => fail(), null);
            else
                fail();
            
            // Raised on the thread running Disconnect, right after the failure has been applied or
            // queued. When a context is set, the pending request may therefore still be unfailed
            // while Closed handlers run.
            Closed?.Invoke();
        }

        /// <summary>
        /// Disconnects and detaches from the process's Exited event. A second call runs Disconnect
        /// again and raises Closed again; removing the handler twice has no further effect.
        /// </summary>
        public void Dispose()
        {
            // Disconnect comes first so that a pending request fails and Closed fires while the
            // Exited handler is still attached.
            Disconnect();
            
            _process.Exited -= ProcessExited;
        }

        public async Task<Result> InitializeAsync()
        {
            // Sends GAPAPIService.CurrentApiVersion in an Initialize command. Like every request
            // here, the value returned is whatever the command object holds once its response has
            // been processed.
            var command = new Initialize(GAPAPIService.CurrentApiVersion, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task ShowGapAsync()
        {
            // Goes through the generic execute path with Result as the expected type but throws
            // the result away. The caller sees only exceptions from the exchange, such as the
            // IOException raised when the pipe closes before an answer.
            await SendExecuteCommand<Result>(CommandBase.CommandId.ShowGAP);
        }

        public async Task<BooleanResult> GetIsLoadingProjectAsync()
        {
            // Execute path with BooleanResult: the type argument fixes the type of command.Result
            // that comes back; the command id alone selects the operation.
            return await SendExecuteCommand<BooleanResult>(CommandBase.CommandId.IsLoadingProject);
        }

        public async Task<Result> PingAsync()
        {
            // A round trip with no payload. It completes once a response is processed for it, and
            // throws if the write fails or the connection closes first, so it can serve as a
            // liveness check.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.Ping);
        }

        public async Task<Result> EnableAPILogAsync(string logFileName)
        {
            // The log file name travels as the data of SetProjectData<string>, the same shape the
            // project-level setters use; the call returns a plain Result.
            return await SendSetProjectDataCommand(CommandBase.CommandId.EnableAPILog, logFileName);
        }

        public async Task<Result> DisableAPILogAsync()
        {
            // Counterpart to EnableAPILogAsync. It carries no data, so it uses the execute path
            // rather than a setter.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.DisableAPILog);
        }

        public async Task<Result> EnableUserEditingAsync()
        {
            // This method and DisableUserEditingAsync both use the execute path with no payload;
            // the command id alone tells them apart.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.EnableUserEditing);
        }

        public async Task<Result> DisableUserEditingAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.DisableUserEditing);
        }

        public async Task<Result> EnablePrivilegedAPIFunctionsAsync(string account)
        {
            // A dedicated command type carries the account string instead of the generic setter.
            // The result is read from that command after the exchange.
            var command = new EnablePrivilegedAPIFunctions(account, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> OLC_ReplaceWithArchivedRevisionAsync(int revisionNumber)
        {
            // The revision number goes unchanged in its own command type; any range check belongs
            // to the receiving side, not this client.
            var command = new OLC_ReplaceWithArchivedRevision(revisionNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> SetAlwaysOnTopAsync()
        {
            // This method and ResetAlwaysOnTopAsync are a pair of payload-free execute commands
            // that differ only in their id.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.SetAlwaysOnTop);
        }

        public async Task<Result> ResetAlwaysOnTopAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.ResetAlwaysOnTop);
        }

        public async Task<Result> SetAliasAsync(string alias)
        {
            // Builds SetProjectData<string> with SetAlias directly. This is the same command
            // SendSetProjectDataCommand would build from the same id and value.
            var command = new SetProjectData<string>(CommandBase.CommandId.SetAlias, alias, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringResult> GetAliasAsync()
        {
            // Read counterpart of SetAliasAsync. It uses the execute path with StringResult rather
            // than GetProjectData, though both return command.Result typed as requested.
            return await SendExecuteCommand<StringResult>(CommandBase.CommandId.GetAlias);
        }

        public async Task<Result> CloseDialogsAsync()
        {
            // CloseDialogs and Close both wait for a response like any other request. If the pipe
            // ends first, Run's finally calls Disconnect, which fails this await with an
            // IOException.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.CloseDialogs);
        }

        public async Task<Result> CloseAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.Close);
        }

        #region Project Level

        public async Task<StringResult> GetGAPVersionAsync()
        {
            // Project-level getter: GetProjectData<T> carries only the command id, and T fixes the
            // result type, here StringResult.
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetGAPVersion);
        }

        public async Task<ProjectPropertiesResult> GetProjectPropertiesAsync()
        {
            // Same project-getter path, with a structured ProjectPropertiesResult in place of a
            // string.
            return await SendGetProjectDataCommand<ProjectPropertiesResult>(CommandBase.CommandId.GetProjectProperties);
        }

        public async Task<StringResult> GetProjectFileNameAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectFileName);
        }

        public async Task<StringArrayResult> GetProjectChangeLogAsync()
        {
            // StringArrayResult holds the change log as several strings, unlike
            // GetModuleChangeLogAsync, whose module-level counterpart returns one StringResult.
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetProjectChangeLog);
        }

        public async Task<PublicationsResult> GetProjectPublicationsAsync()
        {
            return await SendGetProjectDataCommand<PublicationsResult>(CommandBase.CommandId.GetProjectPublications);
        }

        public async Task<BooleanResult> IsProjectPublishedAsync()
        {
            // IsProjectPublished and HasProjectBeenPublished are separate ids on the same getter
            // path, each returning its own BooleanResult.
            return await SendGetProjectDataCommand<BooleanResult>(CommandBase.CommandId.IsProjectPublished);
        }

        public async Task<BooleanResult> HasProjectBeenPublishedAsync()
        {
            return await SendGetProjectDataCommand<BooleanResult>(CommandBase.CommandId.HasProjectBeenPublished);
        }

        public async Task<StringResult> PublishProjectAsync(string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            // All four publish inputs go together in one PublishProject command, with
            // discardChangeLogOnFirstPublish passed as given. The StringResult returned is
            // whatever that command holds after its response.
            var command = new PublishProject(revision, approval, description, discardChangeLogOnFirstPublish, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> UnPublishProjectAsync()
        {
            // Unpublishing takes no arguments, so the execute path is used instead of a dedicated
            // command type.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.UnPublishProject);
        }

        public async Task<StringResult> GetCoderExecutablePathAsync()
        {
            // The two executable-path queries use the execute path with StringResult, not the
            // project getter; only the command id differs.
            return await SendExecuteCommand<StringResult>(CommandBase.CommandId.GetCoderExecutablePath);
        }

        public async Task<StringResult> GetNetsimCoderExecutablePathAsync()
        {
            return await SendExecuteCommand<StringResult>(CommandBase.CommandId.GetNetsimCoderExecutablePath);
        }

        public async Task<StringResult> GetCdrFileSpecAsync()
        {
            // Read side of the CDR file spec. The setter below sends the value through
            // SetProjectData<string>.
            return await SendExecuteCommand<StringResult>(CommandBase.CommandId.GetCdrFileSpec);
        }

        public async Task<Result> SetCdrFileSpecAsync(string fileSpec)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetCdrFileSpec, fileSpec);
        }

        public async Task<StringResult> GetCdrFilePathAsync()
        {
            // The CDR file path is read through the project getter, unlike GetCdrFileSpecAsync,
            // which uses the execute path.
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetCdrFilePath);
        }

        public async Task<TemplatePropertiesResult> GetTemplatePropertiesAsync()
        {
            return await SendGetProjectDataCommand<TemplatePropertiesResult>(CommandBase.CommandId.GetTemplateProperties);
        }

        public async Task<StringArrayResult> GetAllTemplateBlockTypesAsync(bool includeRestrictedBlockTypes)
        {
            // The includeRestrictedBlockTypes flag travels in a dedicated command; the answer
            // comes back as a StringArrayResult.
            var command = new GetAllTemplateBlockTypes(includeRestrictedBlockTypes, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringArrayResult> GetModuleNamesAsync()
        {
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetModuleNames);
        }

        public async Task<StringArrayResult> GetModuleGroupItemNamesAsync(int rootItemNumber)
        {
            // Names the group by rootItemNumber rather than by a module name; compare
            // CreateModuleGroupAtAsync, which names a module.
            var command = new GetModuleGroupItemNames(rootItemNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringArrayResult> GetModuleGroupPathsAsync()
        {
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetModuleGroupPaths);
        }

        public async Task<Result> SetModuleGroupPathsAsync(string[] moduleGroupPaths)
        {
            // The whole array is the data of SetProjectData<string[]>, so T here is string[], not
            // string.
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetModuleGroupPaths, moduleGroupPaths);
        }

        public async Task<Result> CreateModuleGroupAsync(int rootItemNumber, string groupName, string[] moduleNames)
        {
            // Two ways to address the same operation: this one by rootItemNumber,
            // CreateModuleGroupAtAsync by the name of a module. Both send the group name and the
            // list of member modules.
            var command = new CreateModuleGroup(rootItemNumber, groupName, moduleNames, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> CreateModuleGroupAtAsync(string moduleName, string groupName, string[] moduleNames)
        {
            var command = new CreateModuleGroupAt(moduleName, groupName, moduleNames, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> RenameModuleGroupAsync(int rootItemNumber, string newName)
        {
            // Renames the group found by rootItemNumber; RenameModuleGroupContainingAsync below
            // finds the group through a module name instead.
            var command = new RenameModuleGroup(rootItemNumber, newName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> RenameModuleGroupContainingAsync(string moduleName, string newName)
        {
            // Reuses SetModuleData<string>: the module name finds the group and newName is the
            // data, so no dedicated command type is needed.
            return await SendSetModuleDataCommand(CommandBase.CommandId.RenameModuleGroupContaining, moduleName, newName);
        }

        public async Task<Result> DissolveModuleGroupAsync(int rootItemNumber)
        {
            // Dissolves by root item number. The next method does the same through a module name
            // on the module execute path.
            var command = new DissolveModuleGroup(rootItemNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> DissolveModuleGroupContainingAsync(string moduleName)
        {
            // ExecuteModuleCommand carries only the module name, and the id chooses the action;
            // the same helper serves DeleteModule, LockModule and the unpublish calls.
            return await SendExecuteModuleCommand<Result>(CommandBase.CommandId.DissolveModuleGroupContaining, moduleName);
        }

        #endregion Project Level

        #region Project Files

        public async Task<Result> OpenProjectAsync(string fileName)
        {
            // Each project-file operation has its own command type carrying its file name and
            // comments; the Result comes from that command.
            var command = new OpenProject(fileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<ProjectLoadResult> CoerceConvertProjectAsync(string fileName, string templateFileName)
        {
            // Unlike OpenProjectAsync, this one takes a template file and returns the richer
            // ProjectLoadResult.
            var command = new CoerceConvertProject(fileName, templateFileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> SaveProjectAsync(string saveComments)
        {
            var command = new SaveProject(saveComments, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> SaveProjectAsAsync(string fileName, string saveComments)
        {
            // Takes the target file name as well as the comments that SaveProjectAsync sends.
            var command = new SaveProjectAs(fileName, saveComments, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        #endregion Project Files

        #region Project Edit Settings

        public async Task<BooleanResult> GetExternalModeAsync()
        {
            // Getter and setter take different paths: the read uses the execute path with
            // BooleanResult, and the write sends the bool through SetProjectData<bool>.
            return await SendExecuteCommand<BooleanResult>(CommandBase.CommandId.GetExternalMode);
        }

        public async Task<Result> SetExternalModeAsync(bool set)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetExternalMode, set);
        }

        /// <summary>
        /// This property and the ones that follow come in get/set pairs: the getter uses
        /// GetProjectData&lt;StringResult&gt;, the setter SetProjectData&lt;string&gt;, and only
        /// the command id differs between properties.
        /// </summary>
        public async Task<StringResult> GetProjectCoverSheetSizeAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectCoverSheetSize);
        }

        /// <summary>
        /// The size is sent as a name string; the client does not check it against any list.
        /// </summary>
        public async Task<Result> SetProjectCoverSheetSizeAsync(string sizeName)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectCoverSheetSize, sizeName);
        }

        public async Task<StringResult> GetProjectTitleAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectTitle);
        }

        public async Task<Result> SetProjectTitleAsync(string title)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectTitle, title);
        }

        public async Task<StringResult> GetProjectCompanyNameAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectCompanyName);
        }

        public async Task<Result> SetProjectCompanyNameAsync(string companyName)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectCompanyName, companyName);
        }

        public async Task<StringResult> GetProjectCompanyInfoAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectCompanyInfo);
        }

        public async Task<Result> SetProjectCompanyInfoAsync(string companyInfo)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectCompanyInfo, companyInfo);
        }

        public async Task<StringResult> GetProjectProjectNumberAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectProjectNumber);
        }

        public async Task<Result> SetProjectProjectNumberAsync(string projectNumber)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectProjectNumber, projectNumber);
        }

        public async Task<StringResult> GetProjectItemNumberAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectItemNumber);
        }

        public async Task<Result> SetProjectItemNumberAsync(string itemNumber)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectItemNumber, itemNumber);
        }

        public async Task<StringResult> GetProjectCodeIdentNoAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectCodeIdentNo);
        }

        public async Task<Result> SetProjectCodeIdentNoAsync(string codeIdentNo)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectCodeIdentNo, codeIdentNo);
        }

        public async Task<StringResult> GetProjectCommentsAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectComments);
        }

        public async Task<Result> SetProjectCommentsAsync(string comments)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectComments, comments);
        }

        public async Task<StringResult> GetProjectCoverSheetNoticeAsync()
        {
            return await SendGetProjectDataCommand<StringResult>(CommandBase.CommandId.GetProjectCoverSheetNotice);
        }

        public async Task<Result> SetProjectCoverSheetNoticeAsync(string coverSheetNotice)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProjectCoverSheetNotice, coverSheetNotice);
        }

        #endregion Project Edit Settings
        
        #region Module Edit

        public async Task<StringResult> InsertNewModuleAsync(int rootItemNumber, int groupModuleNumber, string newModuleName)
        {
            var command = new InsertNewModule(rootItemNumber, groupModuleNumber, newModuleName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringResult> InsertNewModuleBeforeAsync(string moduleName, string newModuleName)
        {
            // Placement relative to an existing module name. InsertNewModuleAfterAsync is the same
            // with a different command type.
            var command = new InsertNewModuleBefore(moduleName, newModuleName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringResult> InsertNewModuleAfterAsync(string moduleName, string newModuleName)
        {
            var command = new InsertNewModuleAfter(moduleName, newModuleName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }
 
        public async Task<StringResult> AppendNewModuleAsync(string newModuleName)
        {
            // Goes through the module getter path with the new module's name in the moduleName
            // argument. The reply is a StringResult like the other insert methods.
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.AppendNewModule, newModuleName);
        }

        public async Task<Result> DeleteModuleAsync(string moduleName)
        {
            // Deletion by name through the module execute path. It shares the helper with
            // LockModule and the unpublish calls; only the id differs.
            return await SendExecuteModuleCommand<Result>(CommandBase.CommandId.DeleteModule, moduleName);
        }

        public async Task<Result> MergeModuleAsync(string sourceModuleName, string destinationModuleName, int destinationSheetNumber)
        {
            // The source module, destination module and destination sheet number travel together
            // in one MergeModule command.
            var command = new MergeModule(sourceModuleName, destinationModuleName, destinationSheetNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }
        
        public async Task<Result> SplitModuleAsync(string moduleName, string splitModuleName, int splitSheetNumber)
        {
            // The split point and the new module's name go in one SplitModule command.
            var command = new SplitModule(moduleName, splitModuleName, splitSheetNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> TransferSheetsAsync(string sourceModuleName, int sourceSheetNumber, string destinationModuleName, int destinationSheetNumber, int transferCount)
        {
            // Five values in one command: source module and sheet, destination module and sheet,
            // and how many sheets to move.
            var command = new TransferSheets(sourceModuleName, sourceSheetNumber, destinationModuleName, destinationSheetNumber, transferCount, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringResult> RenameModuleAsync(string moduleName, string newName)
        {
            // Returns a StringResult, unlike RenameBlockAsync, which returns a plain Result
            // through the block setter.
            var command = new RenameModule(moduleName, newName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> UnlockModuleAsync(string moduleName, string password)
        {
            // The password is the data of SetModuleData<string> and is written to the pipe by the
            // command's Send along with the module name.
            return await SendSetModuleDataCommand(CommandBase.CommandId.UnlockModule, moduleName, password);
        }

        public async Task<Result> SetModulePasswordAsync(string moduleName, string password)
        {
            // Same setter shape as UnlockModuleAsync, with a different command id.
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModulePassword, moduleName, password);
        }

        public async Task<Result> LockModuleAsync(string moduleName)
        {
            // Locking needs no data, so it uses the module execute path rather than a setter.
            return await SendExecuteModuleCommand<Result>(CommandBase.CommandId.LockModule, moduleName);
        }
       
        public async Task<Result> SetDisallowBuildWhenLockedAsync(string moduleName, bool disallow)
        {
            // This flag's setter sends SetModuleData<bool>, and the getter below reads it back as
            // a BooleanResult by module name.
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetDisallowBuildWhenLocked, moduleName, disallow);
        }

        public async Task<BooleanResult> GetDisallowBuildWhenLockedAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<BooleanResult>(CommandBase.CommandId.GetDisallowBuildWhenLocked, moduleName);
        }

        public async Task<Result> SetModuleSheetsAllowViewWhenLockedAsync(string moduleName, bool allowView)
        {
            // Module-wide view flag. SetSheetAllowViewWhenLockedAsync sets the same kind of flag
            // on one sheet.
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleSheetsAllowViewWhenLocked, moduleName, allowView);
        }

        #endregion Module Edit

        #region Module File IO

        public async Task<Result> ImportModuleAsync(string fileName)
        {
            // The file name travels in a dedicated ImportModule command; the Result comes from
            // that command.
            var command = new ImportModule(fileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<ResultArrayResult> UpdateModulesFromFolderAsync(string folderPath, bool xml)
        {
            // The folder path and the xml flag go in one command. The reply is a ResultArrayResult
            // rather than a single Result.
            var command = new UpdateModulesFromFolder(folderPath, xml, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Exports the specified module without parameterization to the specified file. 
        /// </summary>
        /// <param name="moduleName">Module to export.</param>
        /// <param name="fileName">File to export the module to.</param>
        /// <param name="xml">True to export as .axml, false to export as .abcml</param>
        /// <returns>Returns the result of the operation.</returns>
        public async Task<Result> ExportModuleAsync(string moduleName, string fileName, bool xml = false)
        {
            var command = new ExportModule(moduleName, fileName, xml, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<ResultArrayResult> ExportAllModulesAsync(string folderPath, bool xml = false)
        {
            // The folder form of ExportModuleAsync: xml defaults to false here too, and the reply
            // is a ResultArrayResult.
            var command = new ExportAllModules(folderPath, xml, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Returns the default export specification that corresponds to the
        /// 'Export Options' of the specified module.
        /// </summary>
        /// <param name="moduleName">Module to export.</param>
        /// <returns>Returns the default export specification of the module. </returns>
        public async Task<ModuleExportSpecResult> GetDefaultModuleExportSpecAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<ModuleExportSpecResult>(CommandBase.CommandId.GetDefaultModuleExportSpec, moduleName);
        }

        /// <summary>
        /// Exports part of a module or its parameterization to the specified file. 
        /// </summary>
        /// <param name="exportFileName">File to export the module to.</param>
        /// <param name="exportSpec">Export specification.</param>
        /// <returns>Returns the result of the operation.</returns>
        public async Task<Result> ExportModuleBySpecAsync(string exportFileName, ModuleExportSpec exportSpec)
        {
            var command = new ExportModuleBySpec(exportFileName, exportSpec, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> ExportModuleSheetsAsync(string moduleName, string fileName, int startSheetNumber, int exportSheetCount, bool xml)
        {
            // The range is given as a start sheet number plus a count, with the xml flag
            // alongside, in one command.
            var command = new ExportModuleSheets(moduleName, fileName, startSheetNumber, exportSheetCount, xml, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> ExportModuleParameterizationAsync(string moduleName, string fileName)
        {
            // Parameterization export and import both send the module name and file name in their
            // own command types.
            var command = new ExportModuleParameterization(moduleName, fileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> ImportModuleParameterizationAsync(string moduleName, string fileName)
        {
            var command = new ImportModuleParameterization(moduleName, fileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Exports modules to axml files.
        /// </summary>
        /// <param name="fileName">Folder filespec to export the modules to.</param>
        /// <param name="exportSpecs">Export specifications of the modules.</param>
        /// <returns>Returns the result of the operation.</returns>
        public async Task<ResultArrayResult> ExportProjectAsync(string fileName, ModuleExportSpec[] exportSpecs)
        {
            var command = new ExportProject(fileName, exportSpecs, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        #endregion Module File IO

        #region Module Database IO

        public async Task<ResultArrayResult> ExportToDBAsync(string databasePath)
        {
            // The database path goes in an ExportToDB command, and the reply is a
            // ResultArrayResult.
            var command = new ExportToDB(databasePath, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<DatabaseImportResult> ImportFromTblQueryInDBAsync(string databasePath)
        {
            // Imports from the database at the given path and returns a DatabaseImportResult.
            var command = new ImportFromTblQueryInDB(databasePath, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<ImportTunablesResult> ImportTunablesAsync(string fileName, bool update)
        {
            // The update flag and the file name travel in one ImportTunables command, which
            // returns an ImportTunablesResult.
            var command = new ImportTunables(fileName, update, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        #endregion Module Database IO

        #region Project Completeness and Compile

        public async Task<CompletenessResult> PerformCompletenessCheckAsync()
        {
            // A completeness check needs no arguments, so it goes through the execute path, typed
            // to CompletenessResult.
            return await SendExecuteCommand<CompletenessResult>(CommandBase.CommandId.PerformCompletenessCheck);
        }

        public async Task<CompletenessResult> BuildCdrFileAsync(string arguments)
        {
            // BuildCdrFile and Compile take an argument string passed through unchanged, and both
            // return a CompletenessResult.
            var command = new BuildCdrFile(arguments, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<CompletenessResult> BuildOlcCdrFileAsync()
        {
            // The OLC build variant has no arguments and uses the execute path, unlike
            // BuildCdrFileAsync.
            return await SendExecuteCommand<CompletenessResult>(CommandBase.CommandId.BuildOlcCdrFile);
        }

        public async Task<CompletenessResult> CompileAsync(string arguments)
        {
            var command = new Compile(arguments, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        #endregion Project Completeness and Compile

        #region Module Level

        public async Task<Result> GotoLocationAsync(string moduleName, int sheetNumber, float x, float y, float width, float height)
        {
            // The module, sheet number and a float rectangle (x, y, width, height) are sent
            // together in one GotoLocation command.
            var command = new GotoLocation(moduleName, sheetNumber, x, y, width, height, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> GoToBlockAsync(string fullFieldName)
        {
            // The parameter called fullFieldName is passed as the sole argument of GotoBlock.
            var command = new GotoBlock(fullFieldName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }


        public async Task<Result> GoToFieldAsync(string fullFieldName, bool openBlockProperties = false)
        {
            // openBlockProperties defaults to false and is passed with the field name in one
            // GotoField command.
            var command = new GotoField(fullFieldName, openBlockProperties, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> OpenBlockPropertiesAsync(string blockName, string fieldName)
        {
            // The block and field names go together in an OpenBlockProperties command.
            var command = new OpenBlockProperties(blockName, fieldName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        #endregion Module Level

        #region Module Monitoring

        public async Task<BooleanResult> IsMonitoringAsync()
        {
            // The monitoring state is read through the execute path as a BooleanResult.
            return await SendExecuteCommand<BooleanResult>(CommandBase.CommandId.IsMonitoring);
        }

        public async Task<Result> StartMonitoringAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.StartMonitoring);
        }

        public async Task<Result> StartMonitoring_SOSAsync(string controlName)
        {
            // Each monitoring variant has its own command type carrying its connection details: a
            // control name here, IP strings in the Servlink forms.
            var command = new StartMonitoring_SOS(controlName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> StartMonitoring_ServlinkAsync(string ip)
        {
            var command = new StartMonitoring_Servlink(ip, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> StartMonitoring_ServlinkRedundantAsync(string leftIP, string rightIP, RedundantCPULabel leftRight)
        {
            // Two IP strings plus a RedundantCPULabel that says which side is meant, all in one
            // command.
            var command = new StartMonitoring_ServlinkRedundant(leftIP, rightIP, leftRight, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> StopMonitoringAsync()
        {
            // Stopping takes no arguments and uses the execute path, like StartMonitoringAsync.
            return await SendExecuteCommand<Result>(CommandBase.CommandId.StopMonitoring);
        }

        #endregion Module Monitoring
        
        #region Module Sheet Level

        public async Task<PublicationsResult> GetModulePublicationsAsync(string moduleName)
        {
            // Module-level getter: GetModuleData<T> carries the id and the module name, and T
            // fixes the result type.
            return await SendGetModuleDataCommand<PublicationsResult>(CommandBase.CommandId.GetModulePublications, moduleName);
        }

        public async Task<BooleanResult> IsModulePublishedAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<BooleanResult>(CommandBase.CommandId.IsModulePublished, moduleName);
        }

        public async Task<BooleanResult> HasModuleBeenPublishedAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<BooleanResult>(CommandBase.CommandId.HasModuleBeenPublished, moduleName);
        }

        public async Task<StringResult> PublishModuleAsync(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            // Module form of PublishProjectAsync: the same four publish inputs plus the module
            // name, returning a StringResult.
            var command = new PublishModule(moduleName, revision, approval, description, discardChangeLogOnFirstPublish, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> UnPublishModuleAsync(string moduleName)
        {
            // Unpublishing by module name goes through the module execute path.
            return await SendExecuteModuleCommand<Result>(CommandBase.CommandId.UnPublishModule, moduleName);
        }

        public async Task<StringResult> GetModuleChangeLogAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleChangeLog, moduleName);
        }

        public async Task<StringArrayResult> GetModuleInputReferencesAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringArrayResult>(CommandBase.CommandId.GetModuleInputReferences, moduleName);
        }

        public async Task<StringArrayResult> GetModuleOutputReferencesAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringArrayResult>(CommandBase.CommandId.GetModuleOutputReferences, moduleName);
        }

        public async Task<StringArrayResult> GetModuleDefaultedReferenceInputpointsAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringArrayResult>(CommandBase.CommandId.GetModuleDefaultedReferenceInputpoints, moduleName);
        }

        public async Task<ModulePropertiesResult> GetModulePropertiesAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<ModulePropertiesResult>(CommandBase.CommandId.GetModuleProperties, moduleName);
        }

        public async Task<IntegerResult> GetNumSheetsAsync(string moduleName)
        {
            // The sheet count comes back as an IntegerResult through the module getter.
            return await SendGetModuleDataCommand<IntegerResult>(CommandBase.CommandId.GetNumSheets, moduleName);
        }

        /// <summary>
        /// This property and the ones that follow come in module-level get/set pairs: the getter
        /// uses GetModuleData&lt;StringResult&gt;, the setter SetModuleData&lt;string&gt;, each
        /// keyed by module name and command id.
        /// </summary>
        public async Task<StringResult> GetModuleCoverSheetSizeAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleCoverSheetSize, moduleName);
        }

        public async Task<Result> SetModuleCoverSheetSizeAsync(string moduleName, string sizeName)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleCoverSheetSize, moduleName, sizeName);
        }

        public async Task<StringResult> GetModuleTitleAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleTitle, moduleName);
        }

        public async Task<Result> SetModuleTitleAsync(string moduleName, string title)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleTitle, moduleName, title);
        }

        public async Task<StringResult> GetModuleCompanyNameAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleCompanyName, moduleName);
        }

        public async Task<Result> SetModuleCompanyNameAsync(string moduleName, string companyName)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleCompanyName, moduleName, companyName);
        }

        public async Task<StringResult> GetModuleCompanyInfoAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleCompanyInfo, moduleName);
        }

        public async Task<Result> SetModuleCompanyInfoAsync(string moduleName, string companyInfo)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleCompanyInfo, moduleName, companyInfo);
        }

        public async Task<StringResult> GetModuleProjectNumberAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleProjectNumber, moduleName);
        }

        public async Task<Result> SetModuleProjectNumberAsync(string moduleName, string projectNumber)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleProjectNumber, moduleName, projectNumber);
        }

        public async Task<StringResult> GetModuleItemNumberAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleItemNumber, moduleName);
        }

        public async Task<Result> SetModuleItemNumberAsync(string moduleName, string itemNumber)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleItemNumber, moduleName, itemNumber);
        }

        public async Task<StringResult> GetModuleCodeIdentNoAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleCodeIdentNo, moduleName);
        }

        public async Task<Result> SetModuleCodeIdentNoAsync(string moduleName, string codeIdentNo)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleCodeIdentNo, moduleName, codeIdentNo);
        }

        public async Task<StringResult> GetModuleCommentsAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleComments, moduleName);
        }

        public async Task<Result> SetModuleCommentsAsync(string moduleName, string comments)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleComments, moduleName, comments);
        }

        public async Task<StringResult> GetModuleCoverSheetNoticeAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleCoverSheetNotice, moduleName);
        }

        public async Task<Result> SetModuleCoverSheetNoticeAsync(string moduleName, string coverSheetNotice)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleCoverSheetNotice, moduleName, coverSheetNotice);
        }

        public async Task<StringResult> GetModuleSheetNoticeAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleSheetNotice, moduleName);
        }

        public async Task<Result> SetModuleSheetNoticeAsync(string moduleName, string sheetNotice)
        {
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetModuleSheetNotice, moduleName, sheetNotice);
        }

        public async Task<Result> InsertSheetAsync(string moduleName, int sheetNumber, string sizeName, string sheetCategory, string sheetDescription)
        {
            // Size, category and description are sent together with the module and sheet number in
            // one InsertSheet command.
            var command = new InsertSheet(moduleName, sheetNumber, sizeName, sheetCategory, sheetDescription, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> DeleteSheetAsync(string moduleName, int sheetNumber)
        {
            // Removes one sheet. DeleteSheetRangeAsync adds a count for consecutive sheets.
            var command = new DeleteSheet(moduleName, sheetNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> DeleteSheetRangeAsync(string moduleName, int sheetNumber, int count)
        {
            var command = new DeleteSheetRange(moduleName, sheetNumber, count, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> SetSheetNumbersAsync(string moduleName, int[] newSheetNumbers)
        {
            // The whole int[] is the data of SetModuleData<int[]>.
            return await SendSetModuleDataCommand(CommandBase.CommandId.SetSheetNumbers, moduleName, newSheetNumbers);
        }

        public async Task<Result> MoveSheetAsync(string moduleName, int sourceSheetNumber, int destinationSheetNumber)
        {
            // The source and destination sheet numbers travel in one MoveSheet command.
            var command = new MoveSheet(moduleName, sourceSheetNumber, destinationSheetNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        } 

        public async Task<SheetPropertiesResult> GetSheetPropertiesAsync(string moduleName, int sheetNumber)
        {
            // Sheet-level getter: GetSheetData<T> addresses by module name plus sheet number, and
            // T fixes the result type.
            return await SendGetSheetDataCommand<SheetPropertiesResult>(CommandBase.CommandId.GetSheetProperties, moduleName, sheetNumber);
        }

        public async Task<StringResult> GetSheetChangeLogAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetChangeLog, moduleName, sheetNumber);
        }

        public async Task<StringResult> GetSheetCategoryAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetCategory, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetCategoryAsync(string moduleName, int sheetNumber, string category)
        {
            // Sheet-level setter: SetSheetData<T> carries module, sheet number and data. The text
            // and flag setters below differ only in id and T.
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetCategory, moduleName, sheetNumber, category);
        }

        public async Task<StringResult> GetSheetDescriptionAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetDescription, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetDescriptionAsync(string moduleName, int sheetNumber, string description)
        {
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetDescription, moduleName, sheetNumber, description);
        }

        public async Task<StringResult> GetSheetLongDescriptionAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetLongDescription, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetLongDescriptionAsync(string moduleName, int sheetNumber, string description)
        {
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetLongDescription, moduleName, sheetNumber, description);
        }

        public async Task<StringResult> GetSheetCommentsAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetComments, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetCommentsAsync(string moduleName, int sheetNumber, string description)
        {
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetComments, moduleName, sheetNumber, description);
        }

        public async Task<StringResult> GetSheetSizeAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringResult>(CommandBase.CommandId.GetSheetSize, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetSizeAsync(string moduleName, int sheetNumber, string sizeName)
        {
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetSize, moduleName, sheetNumber, sizeName);
        }

        public async Task<BooleanResult> GetSheetAllowViewWhenLockedAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<BooleanResult>(CommandBase.CommandId.GetSheetAllowViewWhenLocked, moduleName, sheetNumber);
        }

        public async Task<Result> SetSheetAllowViewWhenLockedAsync(string moduleName, int sheetNumber, bool allowView)
        {
            return await SendSetSheetDataCommand(CommandBase.CommandId.SetSheetAllowViewWhenLocked, moduleName, sheetNumber, allowView);
        }

        #endregion Module Sheet Level

        #region Module Parameterization

        public async Task<PublicationsResult> GetModuleParameterizationPublicationsAsync(string moduleName)
        {
            // The parameterization getters mirror the module publication getters, on the same
            // module getter path with their own ids.
            return await SendGetModuleDataCommand<PublicationsResult>(CommandBase.CommandId.GetModuleParameterizationPublications, moduleName);
        }

        public async Task<BooleanResult> IsModuleParameterizationPublishedAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<BooleanResult>(CommandBase.CommandId.IsModuleParameterizationPublished, moduleName);
        }

        public async Task<BooleanResult> HasModuleParameterizationBeenPublishedAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<BooleanResult>(CommandBase.CommandId.HasModuleParameterizationBeenPublished, moduleName);
        }

        public async Task<StringResult> PublishModuleParameterizationAsync(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            // Parameterization form of PublishModuleAsync, with the same inputs, returning a
            // StringResult.
            var command = new PublishModuleParameterization(moduleName, revision, approval, description, discardChangeLogOnFirstPublish, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> UnPublishModuleParameterizationAsync(string moduleName)
        {
            return await SendExecuteModuleCommand<Result>(CommandBase.CommandId.UnPublishModuleParameterization, moduleName);
        }

        public async Task<StringResult> GetModuleParameterizationChangeLogAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringResult>(CommandBase.CommandId.GetModuleParameterizationChangeLog, moduleName);
        }

        #endregion Module Parameterization
        
        #region Block Block Level

        public async Task<StringArrayResult> GetBlockNamesAsync()
        {
            // Block names at three scopes: the whole project (project getter), one module (module
            // getter) and one sheet (sheet getter).
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockNames);
        }

        public async Task<StringArrayResult> GetBlockNamesForModuleAsync(string moduleName)
        {
            return await SendGetModuleDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockNamesForModule, moduleName);
        }

        public async Task<StringArrayResult> GetBlockNamesForSheetAsync(string moduleName, int sheetNumber)
        {
            return await SendGetSheetDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockNamesForSheet, moduleName, sheetNumber);
        }

        public async Task<StringArrayResult> GetBlockInputFieldsAsync(string blockName)
        {
            // Block-level getter: GetBlockData<T> carries the id and the block name, and T fixes
            // the result type.
            return await SendGetBlockDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockInputFields, blockName);
        }

        public async Task<StringArrayResult> GetBlockOutputFieldsAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockOutputFields, blockName);
        }

        public async Task<BlockPropertiesResult> GetBlockPropertiesAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BlockPropertiesResult>(CommandBase.CommandId.GetBlockProperties, blockName);
        }

        public async Task<FieldPropertiesResult> GetFieldPropertiesAsync(string fullFieldName)
        {
            // Field-level getter: GetFieldData<T> addresses by full field name and is used for
            // properties, errors, reference queries and visibility.
            return await SendGetFieldDataCommand<FieldPropertiesResult>(CommandBase.CommandId.GetFieldProperties, fullFieldName);
        }

        public async Task<StringResult> GetBlockNameAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<StringResult>(CommandBase.CommandId.GetBlockName, fullFieldName);
        }

        public async Task<StringArrayResult> GetBlockInputValuesAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockInputValues, blockName);
        }

        public async Task<ErrorResult> GetBlockErrorsAsync(string blockName)
        {
            // Block and field errors share the ErrorResult type but use different helpers: block
            // name here, full field name below.
            return await SendGetBlockDataCommand<ErrorResult>(CommandBase.CommandId.GetBlockErrors, blockName);
        }

        public async Task<ErrorResult> GetFieldErrorsAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<ErrorResult>(CommandBase.CommandId.GetFieldErrors, fullFieldName);
        }

        public async Task<BooleanResult> IsInputFieldAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.IsInputField, fullFieldName);
        }

        public async Task<BooleanResult> IsReferencingFieldAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.IsReferencingField, fullFieldName);
        }

        public async Task<StringResult> GetReferencedFieldNameAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<StringResult>(CommandBase.CommandId.GetReferencedFieldName, fullFieldName);
        }

        public async Task<IntegerResult> GetNumReferencingInputFieldsAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<IntegerResult>(CommandBase.CommandId.GetNumReferencingInputFields, fullFieldName);
        }

        public async Task<StringArrayResult> GetReferencingInputFieldNamesAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<StringArrayResult>(CommandBase.CommandId.GetReferencingInputFieldNames, fullFieldName);
        }

        public async Task<StringArrayResult> GetBlockInputReferencesAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockInputReferences, blockName);
        }

        public async Task<StringArrayResult> GetBlockOutputReferencesAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockOutputReferences, blockName);
        }

        public async Task<StringArrayResult> GetUnresolvedInputsAsync()
        {
            // Unresolved inputs are queried project-wide, so the project getter is used even
            // though this sits among the block calls.
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetUnresolvedInputs);
        }

        public async Task<StringResult> GetRategroupAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetRategroup, blockName);
        }

        public async Task<Result> SetRategroupAsync(string blockName, string value)
        {
            // Block-level setter: SetBlockData<T> carries the block name and data. The string and
            // bool setters that follow differ only in id and T.
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetRategroup, blockName, value);
        }

        public async Task<BooleanResult> GetDisallowConstantAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetDisallowConstant, blockName);
        }

        public async Task<Result> SetDisallowConstantAsync(string blockName, bool disallow)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetDisallowConstant, blockName, disallow);
        }

        public async Task<BooleanResult> GetDisallowTunableAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetDisallowTunable, blockName);
        }

        public async Task<Result> SetDisallowTunableAsync(string blockName, bool disallow)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetDisallowTunable, blockName, disallow);
        }

        public async Task<BooleanResult> GetDisallowReferenceAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetDisallowReference, blockName);
        }

        public async Task<Result> SetDisallowReferenceAsync(string blockName, bool disallow)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetDisallowReference, blockName, disallow);
        }

        public async Task<StringResult> GetLiteralValuesAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetLiteralValues, blockName);
        }

        public async Task<Result> SetLiteralValuesAsync(string blockName, string values)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetLiteralValues, blockName, values);
        }

        public async Task<StringResult> GetLowUserLimitAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetLowUserLimit, blockName);
        }

        public async Task<Result> SetLowUserLimitAsync(string blockName, string value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetLowUserLimit, blockName, value);
        }

        public async Task<StringResult> GetHighUserLimitAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetHighUserLimit, blockName);
        }

        public async Task<Result> SetHighUserLimitAsync(string blockName, string value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetHighUserLimit, blockName, value);
        }

        public async Task<StringResult> GetUserDefaultValueAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetUserDefaultValue, blockName);
        }

        public async Task<Result> SetUserDefaultValueAsync(string blockName, string value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetUserDefaultValue, blockName, value);
        }

        public async Task<StringResult> GetExpectedReferenceValueAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetExpectedReferenceValue, blockName);
        }

        public async Task<Result> SetExpectedReferenceValueAsync(string blockName, string value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetExpectedReferenceValue, blockName, value);
        }

        public async Task<BooleanResult> GetInputParameterizationDisabledAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetInputParameterizationDisabled, blockName);
        }

        public async Task<Result> SetInputParameterizationDisabledAsync(string blockName, bool value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetInputParameterizationDisabled, blockName, value);
        }

        public async Task<BoundsResult> GetBlockBoundsAsync(string blockName)
        {
            // Bounds come back as a BoundsResult. SetBlockLocationAsync below returns the same
            // type after the move.
            return await SendGetBlockDataCommand<BoundsResult>(CommandBase.CommandId.GetBlockBounds, blockName);
        }

        public async Task<BoundsResult> SetBlockLocationAsync(string blockName, int x, int y)
        {
            // Integer x and y go in a dedicated command; the reply is a BoundsResult rather than a
            // plain Result.
            var command = new SetBlockLocation(blockName, x, y, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<StringResult> GetBlockTypeAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockType, blockName);
        }

        public async Task<StringResult> GetUniqueBlockTypeAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetUniqueBlockType, blockName);
        }

        public async Task<BooleanResult> IsUserBlockAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsUserBlock, blockName);
        }

        public async Task<BooleanResult> IsCUserBlockAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsCUserBlock, blockName);
        }

        public async Task<StringResult> GetBlockDescriptionAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockDescription, blockName);
        }

        public async Task<Result> SetBlockDescriptionAsync(string blockName, string description)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetBlockDescription, blockName, description);
        }

        public async Task<StringResult> GetBlockGroupAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockGroup, blockName);
        }

        public async Task<Result> SetBlockGroupAsync(string blockName, string group)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetBlockGroup, blockName, group);
        }

        public async Task<StringResult> GetBlockUsageAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockUsage, blockName);
        }

        public async Task<Result> SetBlockUsageAsync(string blockName, string usage)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetBlockUsage, blockName, usage);
        }

        public async Task<StringResult> GetBlockUnitsAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockUnits, blockName);
        }

        public async Task<Result> SetBlockUnitsAsync(string blockName, string units)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetBlockUnits, blockName, units);
        }

        public async Task<StringResult> GetBlockDocumentationStyleAsync(string blockName)
        {
            return await SendGetBlockDataCommand<StringResult>(CommandBase.CommandId.GetBlockDocumentationStyle, blockName);
        }

        public async Task<Result> SetBlockDocumentationStyleAsync(string blockName, string style)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetBlockDocumentationStyle, blockName, style);
        }

        public async Task<BooleanResult> IsBlockDescriptionShownAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsBlockDescriptionShown, blockName);
        }

        public async Task<Result> ShowBlockDescriptionAsync(string blockName, bool show)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.ShowBlockDescription, blockName, show);
        }

        public async Task<BooleanResult> IsBlockGroupShownAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsBlockGroupShown, blockName);
        }

        public async Task<Result> ShowBlockGroupAsync(string blockName, bool show)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.ShowBlockGroup, blockName, show);
        }

        public async Task<BooleanResult> IsBlockUsageShownAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsBlockUsageShown, blockName);
        }

        public async Task<Result> ShowBlockUsageAsync(string blockName, bool show)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.ShowBlockUsage, blockName, show);
        }

        public async Task<BooleanResult> IsBlockUnitsShownAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsBlockUnitsShown, blockName);
        }

        public async Task<Result> ShowBlockUnitsAsync(string blockName, bool show)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.ShowBlockUnits, blockName, show);
        }

        public async Task<BooleanResult> GetSuppressInputEncapsulationWarningsAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetSuppressInputEncapsulationWarnings, blockName);
        }

        public async Task<Result> SetSuppressInputEncapsulationWarningsAsync(string blockName, bool value)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetSuppressInputEncapsulationWarnings, blockName, value);
        }

        public async Task<BooleanResult> GetSuppressOutputEncapsulationWarningsAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.GetSuppressOutputEncapsulationWarnings, blockName);
        }

        public async Task<Result> SetSuppressOutputEncapsulationWarningsAsync(string blockName, bool show)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetSuppressOutputEncapsulationWarnings, blockName, show);
        }

        public async Task<BooleanResult> IsSpecialShapeAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.IsSpecialShape, blockName);
        }

        public async Task<Result> SetSpecialShapeAsync(string blockName, bool special)
        {
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetSpecialShape, blockName, special);
        }

        public async Task<BooleanResult> SupportsMinimumWidthAsync(string blockName)
        {
            return await SendGetBlockDataCommand<BooleanResult>(CommandBase.CommandId.SupportsMinimumWidth, blockName);
        }

        public async Task<IntegerResult> GetMinimumWidthAsync(string blockName)
        {
            return await SendGetBlockDataCommand<IntegerResult>(CommandBase.CommandId.GetMinimumWidth, blockName);
        }

        public async Task<IntegerResult> GetWidthAsync(string blockName)
        {
            return await SendGetBlockDataCommand<IntegerResult>(CommandBase.CommandId.GetWidth, blockName);
        }

        public async Task<Result> SetMinimumWidthAsync(string blockName, int value)
        {
            // SetBlockData<int>: the one block setter here whose data is an int.
            return await SendSetBlockDataCommand(CommandBase.CommandId.SetMinimumWidth, blockName, value);
        }

        public async Task<Result> CreateBlockAsync(string blockType, string blockName, string moduleName, int sheetNumber, int x, int y)
        {
            // Every placement detail (type, name, module, sheet, x and y) is sent in one
            // CreateBlock command.
            var command = new CreateBlock(blockType, blockName, moduleName, sheetNumber, x, y, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> RenameBlockAsync(string blockName, string newBlockName)
        {
            // Reuses the block setter, with the new name as its data, and returns a plain Result.
            return await SendSetBlockDataCommand(CommandBase.CommandId.RenameBlock, blockName, newBlockName);
        }

        public async Task<Result> DeleteBlockAsync(string blockName)
        {
            var command = new DeleteBlock(blockName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> ConvertBlockAsync(string blockName, string newBlockType, string conversionMappingFileName)
        {
            // The new type and the name of a mapping file travel together with the block name.
            var command = new ConvertBlock(blockName, newBlockType, conversionMappingFileName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> OLCUnlockBlockAsync(string blockName)
        {
            // Dedicated command carrying only the block name.
            var command = new OLCUnlockBlock(blockName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> SetOLCModeAsync(bool on)
        {
            // Project-level setter sending a bool, although it sits with the block calls.
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetOLCMode, on);
        }
        #endregion Module Block Level
        
        #region Block Repeat Level

        public async Task<IntegerResult> GetMinRepeatsAsync(string blockType, string repeatGroupName)
        {
            // Min and max share one helper that is keyed by block type and repeat group, not by
            // block name, and always returns an IntegerResult.
            return await SendGetMinMaxRepeatDataCommand(CommandBase.CommandId.GetMinRepeats, blockType, repeatGroupName);
        }

        public async Task<IntegerResult> GetMaxRepeatsAsync(string blockType, string repeatGroupName)
        {
            return await SendGetMinMaxRepeatDataCommand(CommandBase.CommandId.GetMaxRepeats, blockType, repeatGroupName);
        }

        public async Task<IntegerResult> GetNumRepeatsAsync(string blockName, string repeatGroupName, int repeatGroupRepeatNumber)
        {
            // Counts repeats on a specific block. The repeatGroupRepeatNumber identifies which
            // instance of the group is meant.
            var command = new GetNumRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> InsertRepeatsAsync(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int insertRepeatNumber, int insertCount, bool forceHidden)
        {
            // Insert and delete take the same group coordinates plus a position and a count;
            // insert also sends forceHidden.
            var command = new InsertRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber, insertRepeatNumber, insertCount, forceHidden, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<Result> DeleteRepeatsAsync(string blockName, string repeatGroupName, int repeatGroupRepeatNumber, int deleteRepeatNumber, int deleteCount)
        {
            var command = new DeleteRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber, deleteRepeatNumber, deleteCount, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }
        #endregion Block Repeat Level

        #region Field Level

        public async Task<BooleanResult> IsFieldShownAsync(string fullFieldName)
        {
            // Field visibility: the getter uses GetFieldData<BooleanResult>, the setter
            // SetFieldData<bool>.
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.IsFieldShown, fullFieldName);
        }

        public async Task<Result> ShowFieldAsync(string fullFieldName, bool show)
        {
            return await SendSetFieldDataCommand(CommandBase.CommandId.ShowField, fullFieldName, show);
        }
        #endregion Field Level

        #region Field Input Level

        public async Task<InputValueResult> GetInputValueAsync(string fullInputFieldName)
        {
            // The parameter is named fullInputFieldName, but it goes through the same field getter
            // as any other field name.
            return await SendGetFieldDataCommand<InputValueResult>(CommandBase.CommandId.GetInputValue, fullInputFieldName);
        }

        public async Task<Result> SetInputValueAsync(string fullFieldName, string value)
        {
            // The value is sent as a string through SetFieldData<string>.
            return await SendSetFieldDataCommand(CommandBase.CommandId.SetInputValue, fullFieldName, value);
        }

        public async Task<BooleanResult> HasInvertBubbleAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.HasInvertBubble, fullFieldName);
        }

        public async Task<Result> SetInvertBubbleAsync(string fullFieldName, bool set)
        {
            // The invert flag goes through SetFieldData<bool>; its getter is HasInvertBubbleAsync.
            return await SendSetFieldDataCommand(CommandBase.CommandId.SetInvertBubble, fullFieldName, set);
        }
        #endregion Field Input Level

        #region Field Output Level

        public async Task<Result> CreateLinkAsync(string fullOutputFieldName, string fullInputFieldName)
        {
            // The order matters: the output field comes first and the input field second in the
            // CreateLink command.
            var command = new CreateLink(fullOutputFieldName, fullInputFieldName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        public async Task<BooleanResult> IsConnectedByLinkAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.IsConnectedByLink, fullFieldName);
        }

        public async Task<Result> ChangeLinkIntoReferenceAsync(string fullFieldName)
        {
            // Converting either way needs only the field name, so ExecuteFieldCommand is used
            // rather than a setter.
            return await SendExecuteFieldCommand<Result>(CommandBase.CommandId.ChangeLinkIntoReference, fullFieldName);
        }

        public async Task<BooleanResult> CanBeChangedIntoLinkAsync(string fullFieldName)
        {
            return await SendGetFieldDataCommand<BooleanResult>(CommandBase.CommandId.CanBeChangedIntoLink, fullFieldName);
        }

        public async Task<Result> ChangeReferenceIntoLinkAsync(string fullFieldName)
        {
            return await SendExecuteFieldCommand<Result>(CommandBase.CommandId.ChangeReferenceIntoLink, fullFieldName);
        }

        #endregion Field Output Level

        #region Undo/Redo Operations

        public async Task<IntegerResult> UndoCountAsync()
        {
            // Counts use the project getter with IntegerResult; Undo and Redo themselves use the
            // execute path.
            return await SendGetProjectDataCommand<IntegerResult>(CommandBase.CommandId.UndoCount);
        }
                                                                               
        public async Task<Result> UndoAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.Undo);
        }

        public async Task<IntegerResult> RedoCountAsync()
        {
            return await SendGetProjectDataCommand<IntegerResult>(CommandBase.CommandId.RedoCount);
        }

        public async Task<Result> RedoAsync()
        {
            return await SendExecuteCommand<Result>(CommandBase.CommandId.Redo);
        }

        #endregion Undo/Redo Operations

        #region File Access Path Accessors

        public async Task<Result> SetProductPathAsync(string path)
        {
            // The three path setters each send one string through SetProjectData<string>.
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetProductPath, path);
        }

        public async Task<Result> SetSharedProductPathAsync(string path)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetSharedProductPath, path);
        }

        public async Task<Result> SetTemplatePathAsync(string path)
        {
            return await SendSetProjectDataCommand(CommandBase.CommandId.SetTemplatePath, path);
        }
        #endregion File Access Path Accessors
        
        #region Template Level

        public async Task<StringArrayResult> GetSupportedBlockTypesAsync()
        {
            // Template lists are project-wide, so the project getter is used with
            // StringArrayResult.
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetSupportedBlockTypes);
        }

        public async Task<StringArrayResult> GetRestrictedBlockTypesAsync()
        {
            return await SendGetProjectDataCommand<StringArrayResult>(CommandBase.CommandId.GetRestrictedBlockTypes);
        }

        public async Task<StringResult> GetBlockDef_MinCountLimitAsync(string blockType)
        {
            // Block-definition queries are keyed by block type, not by block name, through
            // GetBlockTypeData<T>.
            return await SendGetBlockTypeDataCommand<StringResult>(CommandBase.CommandId.GetBlockDef_MinCountLimit, blockType);
        }

        public async Task<StringResult> GetBlockDef_MaxCountLimitAsync(string blockType)
        {
            return await SendGetBlockTypeDataCommand<StringResult>(CommandBase.CommandId.GetBlockDef_MaxCountLimit, blockType);
        }

        public async Task<StringArrayResult> GetBlockDef_InputFieldsAsync(string blockType)
        {
            return await SendGetBlockTypeDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockDef_InputFields, blockType);
        }

        public async Task<StringArrayResult> GetBlockDef_OutputFieldsAsync(string blockType)
        {
            return await SendGetBlockTypeDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockDef_OutputFields, blockType);
        }

        public async Task<StringArrayResult> GetBlockDef_RepeatGroupsAsync(string blockType)
        {
            return await SendGetBlockTypeDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockDef_RepeatGroups, blockType);
        }

        public async Task<StringArrayResult> GetRepeatGroupDef_InputFieldsAsync(string blockType, string repeatGroupName)
        {
            // Repeat-group definitions need both the block type and the group name, through
            // GetBlockTypeRepeatsData<T>.
            return await SendGetBlockTypeRepeatsDataCommand<StringArrayResult>(CommandBase.CommandId.GetRepeatGroupDef_InputFields, blockType, repeatGroupName);
        }

        public async Task<StringArrayResult> GetRepeatGroupDef_OutputFieldsAsync(string blockType, string repeatGroupName)
        {
            return await SendGetBlockTypeRepeatsDataCommand<StringArrayResult>(CommandBase.CommandId.GetRepeatGroupDef_OutputFields, blockType, repeatGroupName);
        }

        public async Task<StringArrayResult> GetRepeatGroupDef_NestedRepeatGroupsAsync(string blockType, string repeatGroupName)
        {
            return await SendGetBlockTypeRepeatsDataCommand<StringArrayResult>(CommandBase.CommandId.GetRepeatGroupDef_NestedRepeatGroups, blockType, repeatGroupName);
        }

        public async Task<StringArrayResult> GetBlockDef_RategroupListAsync(string blockType)
        {
            return await SendGetBlockTypeDataCommand<StringArrayResult>(CommandBase.CommandId.GetBlockDef_RategroupList, blockType);
        }

        public async Task<StringResult> GetInputFieldDef_LowValueLimitAsync(string blockType, string fieldDefName)
        {
            // Input-field definitions are addressed by block type plus field definition name,
            // through GetBlockTypeFieldData<T>.
            return await SendGetBlockTypeFieldDataCommand<StringResult>(CommandBase.CommandId.GetInputFieldDef_LowValueLimit, blockType, fieldDefName);
        }

        public async Task<StringResult> GetInputFieldDef_HighValueLimitAsync(string blockType, string fieldDefName)
        {
            return await SendGetBlockTypeFieldDataCommand<StringResult>(CommandBase.CommandId.GetInputFieldDef_HighValueLimit, blockType, fieldDefName);
        }

        public async Task<StringResult> GetInputFieldDef_DefaultValueAsync(string blockType, string fieldDefName)
        {
            return await SendGetBlockTypeFieldDataCommand<StringResult>(CommandBase.CommandId.GetInputFieldDef_DefaultValue, blockType, fieldDefName);
        }

        public async Task<StringArrayResult> GetInputFieldDef_AllowedValuesAsync(string blockType, string fieldDefName)
        {
            return await SendGetBlockTypeFieldDataCommand<StringArrayResult>(CommandBase.CommandId.GetInputFieldDef_AllowedValues, blockType, fieldDefName);
        }
        #endregion Template Level

        /// <summary>
        /// Each helper from here on follows the same three steps: build a command carrying the id,
        /// its address arguments and CommandFinished; await SendCommand; return command.Result. The
        /// awaited task carries no data, so the value always comes from the command object.
        /// </summary>
        async Task<T> SendGetProjectDataCommand<T>(CommandBase.CommandId commandId)
        {
            var command = new GetProjectData<T>(commandId, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Public, unlike most helpers here, so callers can send any project-level set id with any
        /// data type T. The Result type is fixed whatever T is.
        /// </summary>
        public async Task<Result> SendSetProjectDataCommand<T>(CommandBase.CommandId commandId, T data)
        {
            var command = new SetProjectData<T>(commandId, data, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetModuleDataCommand<T>(CommandBase.CommandId commandId, string moduleName)
        {
            var command = new GetModuleData<T>(commandId, moduleName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Also public: a module-level setter for any id and data type T, returning a plain Result.
        /// </summary>
        public async Task<Result> SendSetModuleDataCommand<T>(CommandBase.CommandId commandId, string moduleName, T data)
        {
            var command = new SetModuleData<T>(commandId, moduleName, data, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetSheetDataCommand<T>(CommandBase.CommandId commandId, string moduleName, int sheetNumber)
        {
            var command = new GetSheetData<T>(commandId, moduleName, sheetNumber, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Public sheet-level setter, addressed by module name plus sheet number.
        /// </summary>
        public async Task<Result> SendSetSheetDataCommand<T>(CommandBase.CommandId commandId, string moduleName, int sheetNumber, T data)
        {
            var command = new SetSheetData<T>(commandId, moduleName, sheetNumber, data, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetBlockDataCommand<T>(CommandBase.CommandId commandId, string blockName)
        {
            var command = new GetBlockData<T>(commandId, blockName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<Result> SendSetBlockDataCommand<T>(CommandBase.CommandId commandId, string blockName, T data)
        {
            var command = new SetBlockData<T>(commandId, blockName, data, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetFieldDataCommand<T>(CommandBase.CommandId commandId, string fullFieldName)
        {
            var command = new GetFieldData<T>(commandId, fullFieldName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<Result> SendSetFieldDataCommand<T>(CommandBase.CommandId commandId, string fullFieldName, T data)
        {
            var command = new SetFieldData<T>(commandId, fullFieldName, data, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Not generic: the result is always an IntegerResult. Both GetMinRepeats and GetMaxRepeats
        /// go through it.
        /// </summary>
        async Task<IntegerResult> SendGetMinMaxRepeatDataCommand(CommandBase.CommandId commandId, string blockType, string repeatGroupName)
        {
            var command = new GetMinMaxRepeats(commandId, blockType, repeatGroupName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetBlockTypeDataCommand<T>(CommandBase.CommandId commandId, string blockType)
        {
            var command = new GetBlockTypeData<T>(commandId, blockType, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetBlockTypeRepeatsDataCommand<T>(CommandBase.CommandId commandId, string blockType, string repeatGroupName)
        {
            var command = new GetBlockTypeRepeatsData<T>(commandId, blockType, repeatGroupName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendGetBlockTypeFieldDataCommand<T>(CommandBase.CommandId commandId, string blockType, string fieldDefName)
        {
            var command = new GetBlockTypeFieldData<T>(commandId, blockType, fieldDefName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Execute helpers send only an id plus any address. T is the result type the command
        /// holds, whether Result, BooleanResult, StringResult or CompletenessResult.
        /// </summary>
        async Task<T> SendExecuteCommand<T>(CommandBase.CommandId commandId)
        {
            var command = new ExecuteCommand<T>(commandId, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendExecuteModuleCommand<T>(CommandBase.CommandId commandId, string moduleName)
        {
            var command = new ExecuteModuleCommand<T>(commandId, moduleName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        async Task<T> SendExecuteFieldCommand<T>(CommandBase.CommandId commandId, string fieldName)
        {
            var command = new ExecuteFieldCommand<T>(commandId, fieldName, CommandFinished);
            await SendCommand(command);
            return command.Result;
        }

        /// <summary>
        /// Runs one request/response exchange. Callers must await each request before starting the
        /// next: _waiter and _currentRequest are single fields, so a second call replaces both, and
        /// the first call's task can no longer be reached through them.
        /// </summary>
        async Task SendCommand(CommandBase command)
        {
            // A new source for each request. TrySet calls made elsewhere reach whichever source is
            // current when they run.
            _waiter = new TaskCompletionSource<bool>();
            // Set before the write so that a fast response, read by Run as soon as the bytes
            // arrive, finds a request to go to instead of being thrown away.
            _currentRequest = command;

            // The write goes to the stream on the context given at construction, so sends and
            // response dispatch share one context. When the caller is already on that context, the
            // send runs inline, as it does when there is no context.
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                // Post queues the write and returns at once. A write failure therefore reaches the
                // caller through _waiter, not as an exception thrown here.
                _synchronizationContext.Post(async callback =>
                {
                    SendCommand();
                }, null);
            }
            else
            {
                // Inline path: with no context, or already on it, the write happens before this
                // method first awaits.
                SendCommand();
            }
            
            // This completes when CommandFinished runs for the response, and fails when the send
            // fails or the connection closes. The result is then read from the command object, not
            // from this task.
            await _waiter.Task;
            // Reached only on success. When the awaited task faults, the exception propagates
            // first, and _waiter keeps the faulted source until the next request replaces it.
            _waiter = null;
        }

        /// <summary>
        /// Writes the current request through the shared writer. It reads _currentRequest when it
        /// runs, so a posted write sends whichever request is current at that moment.
        /// </summary>
        void SendCommand()
        {
            try
            {
                _currentRequest.Send(_streamWriter);
            }
            catch (Exception e)
            {
                // On a failed write, the pending request is cleared and its waiter fails with the
                // exception, so the awaiting caller sees it, whether or not the send was posted to
                // the context.
                _currentRequest = null;
                _waiter?.TrySetException(e);
            }
        }

        /// <summary>
        /// Completion callback passed to every command when it is built. It clears the pending
        /// request before completing the waiter, so any later line that arrives is thrown away by
        /// Run. TrySetResult has no effect if a failure or Disconnect already completed that
        /// source.
        /// </summary>
        void CommandFinished(CommandBase command)
        {
            _currentRequest = null;
            _waiter?.TrySetResult(true);
        }

        /// <summary>
        /// Process.Exited is raised on a thread-pool thread, so Dispose and the Closed event may
        /// run concurrently with a pending request. A request awaiting its response at that point
        /// fails through Disconnect.
        /// </summary>
        void ProcessExited(object sender, EventArgs e)
        {
            // Calls Dispose rather than just Disconnect, so the handler is also removed from the
            // process that has exited.
            Dispose();
        }

        /// <summary>
        /// Opens the pipe, signals Connect, then reads one line per message until the pipe ends.
        /// Because this async void method starts on a new thread with no synchronization context,
        /// the code after the first await continues on thread-pool threads. Each pass ends in
        /// Disconnect, which nulls _serviceThread, so the outer loop normally runs once for each
        /// thread Connect starts.
        /// </summary>
        async void Run()
        {
            while (_serviceThread != null)
            {
                try
                {   
                    // "." is the local machine. PipeOptions.Asynchronous lets the later
                    // ReadLineAsync use asynchronous I/O instead of a thread blocked on the read.
                    _clientStream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    // Blocks this thread for up to _connectionTimeout milliseconds. On timeout,
                    // TimeoutException skips to the catch blocks and finally, and Connect then
                    // sees IsConnected as false.
                    _clientStream.Connect(_connectionTimeout);
                    // Reader and writer both use UTF-8 over the same stream: the reader serves
                    // this loop, and the writer serves SendCommand.
                    _streamReader = new StreamReader(_clientStream, Encoding.UTF8);
                    _streamWriter = new StreamWriter(_clientStream, Encoding.UTF8);
                    // Connect is released only after the reader and writer exist, so the first
                    // request made after Create finds a writer to send with.
                    _connectionWaiter?.TrySetResult(true);
                    
                    // Checked before each read. Failures caught inside leave the loop running as
                    // long as the stream still reports connected.
                    while (IsConnected)
                    {
                        try
                        {

                            // Completes with one line, or with null at end of stream. An
                            // IOException from a broken pipe goes to the inner catch, which fails
                            // the pending request before the loop checks IsConnected again.
                            var line = await _streamReader.ReadLineAsync();

                            // A null read means the pipe closed. A Unix pipe keeps reporting
                            // connected, so the loop ends here rather than on the next check.
                            if (line == null)
                                break;
                            // The factory turns the raw line into a command object. A line it
                            // cannot parse throws, and the catch below fails the pending request and
                            // keeps reading.
                            var command = _commandFactory.CreateCommand(line);
                            
                            // With no request pending, the parsed command is thrown away, so a
                            // response arriving after CommandFinished or after a failed write has
                            // no effect.
                            if (_currentRequest != null)
                            {
                                if (_synchronizationContext != null)
                                {
                                    // The lambda reads _currentRequest when the context runs it,
                                    // not now. If the request was cleared in between, the
                                    // null-conditional call drops the response.
                                    _synchronizationContext.Post(obj => _currentRequest?.ProcessResponse(command), null);
                                }
                                else
                                {
                                    // Without a context, the response is processed on the reading
                                    // thread before the next line is read, so processing and the
                                    // caller's code after its await can overlap.
                                    _currentRequest.ProcessResponse(command);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A response that cannot be read or processed fails the request
                            // awaiting it.
                            _waiter?.TrySetException(e);
                        }
                    }
                }
                catch (TimeoutException e)
                {
                      
                }
                catch (Exception )
                {
                }
                finally
                {
                   // Signals Connect in the failure cases. If it already fired after a successful
                   // connect, this TrySetResult has no effect.
                   _connectionWaiter?.TrySetResult(true);
                   // Every way out of the connection (null read, timeout, any other exception)
                   // ends here, which fails a pending request with IOException, raises Closed and
                   // clears _serviceThread.
                   Disconnect();
                }
          }
       }
    }
}
