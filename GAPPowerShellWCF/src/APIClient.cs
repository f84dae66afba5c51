/*
 * Wraps a named-pipe WCF connection to one running process so that callers get result objects
 * instead of exceptions. The constructor derives the endpoint address from the target process's Id
 * and builds a ChannelFactory once. Every wrapper below the converters calls InvokeWCF, which
 * checks that the process is still alive, opens a fresh channel for that one call, runs the
 * supplied lambda on it and disposes it. Any exception becomes a Result whose ResultCode is
 * Exception, and one of the small static converters wraps it into the caller's expected result
 * type. The message size cap lives in the factory's binding, so changing it rebuilds the factory,
 * while the operation timeout is applied to each new channel as it is created.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using GAPAPI;

namespace GAPPowerShellWCF
{
    /// <summary>
    /// Holds one target process, its fixed endpoint address and the current channel factory.
    /// Nothing here keeps a channel open between calls: each remote operation opens and disposes
    /// its own channel. The process is checked again before every call, so the client object stays
    /// usable in code after the process is gone and simply reports failures.
    /// </summary>
    public class APIClient
    {
        /// <summary>
        /// The target process. It is kept so that each call can check HasExited before opening a
        /// channel, and GetProcess returns this same instance unchanged.
        /// </summary>
        private readonly Process _process;
        /// <summary>
        /// Endpoint address, computed once in the constructor from the process Id. It feeds the
        /// factory's EndpointAddress and the exited-process message, and it stays the same even
        /// when the factory is rebuilt.
        /// </summary>
        private readonly string _uri;
        /// <summary>
        /// Not readonly because SetMaxReceivedMessageSize replaces it with a factory built from the
        /// new size. Every channel is created from whichever factory is current at the moment of
        /// the call.
        /// </summary>
        private ChannelFactory<IAPI> _channelFactory;

        /// <summary>
        /// Default cap in bytes on one received message: 4 * 1024 * 1024 = 4194304, i.e. 4 MiB. A
        /// reply larger than the cap makes the call throw inside InvokeWCF, so it comes back as an
        /// Exception result rather than as data.
        /// </summary>
        private const long DEFAULT_MAXRECEIVEDMESSAGESIZE = 4194304;
        /// <summary>
        /// Default per-call timeout in seconds, because CreateClientChannel passes the value to
        /// TimeSpan.FromSeconds. 600 therefore allows ten minutes for each operation.
        /// </summary>
        private const int DEFAULT_OPERATIONTIMEOUT = 600;

        /// <summary>
        /// Current size cap. It is only read when a factory is built, so assigning it without
        /// rebuilding the factory would leave existing and future channels on the old cap.
        /// </summary>
        private long _maxReceivedMessageSize = DEFAULT_MAXRECEIVEDMESSAGESIZE;
        /// <summary>
        /// Current timeout in seconds. It is read every time a channel is created, so a change
        /// takes effect from the next call on.
        /// </summary>
        private int _operationTimeout = DEFAULT_OPERATIONTIMEOUT;

        //============================================================
        public APIClient(Process process)
        //============================================================
        {
            // The factory is built eagerly, but no connection is made here; a process that has
            // already exited is only noticed at the first call. process must be non-null, since
            // its Id is read right away to form the address.
            _process = process;
            _uri = API.Uri(process.Id);
            CreateChannelFactory();
        }


        //============================================================
        private void CreateChannelFactory()
        //============================================================
        {
            // Builds the factory over a named-pipe binding with security mode None, carrying the
            // current _maxReceivedMessageSize and aimed at the fixed _uri. The binding's values
            // are taken when the factory is created, which is why the size setter calls this again
            // instead of just storing the new value. The previous factory is overwritten without
            // being closed, so any caller that replaces a factory aborts the old one first.
            _channelFactory = new ChannelFactory<IAPI>(
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxReceivedMessageSize = _maxReceivedMessageSize
                },
                new EndpointAddress(_uri));
        }


        //============================================================
        private IClientChannel CreateClientChannel()
        //============================================================
        {
            // Creates one channel per call. The HasExited check comes first, so a dead target
            // yields a plain Exception whose message names the endpoint, instead of whatever
            // transport error the absent pipe would raise. InvokeWCF reports plain Exceptions by
            // their message alone, so the caller sees exactly that text.
            if (_process.HasExited)
            {
                throw new Exception("Process for '" + _uri + "' has exited");
            }

            // The proxy from CreateChannel is cast to IClientChannel so its timeout can be set and
            // the using block in InvokeWCF can dispose it. InvokeWCF casts the same object back to
            // IAPI to make the actual call.
            IClientChannel channel = _channelFactory.CreateChannel() as IClientChannel;
            // The timeout is set per channel from the current field. For example, after
            // SetOperationTimeout(30) the next call waits at most 30 seconds for its reply, while
            // the factory itself is untouched.
            channel.OperationTimeout = TimeSpan.FromSeconds(_operationTimeout);
            return channel;
        }


        //============================================================
        public StringResult Alias
        //============================================================
        {
            // Each read makes a remote GetAlias call and returns its StringResult, including an
            // Exception result when the call fails. Reading it in a loop therefore sends one
            // request per read; nothing is cached on this side.
            get { return GetAlias(); }
        }


        //============================================================
        public string Uri
        //============================================================
        {
            // Returns the address fixed at construction, the same string used in the
            // exited-process message.
            get { return _uri; }
        }


        //============================================================
        public void DisconnectClient()
        //============================================================
        {
            // Aborts the current factory, which tears down its channels at once without a graceful
            // close. No new factory is built here, so later wrappers still use the aborted one;
            // SetMaxReceivedMessageSize is the only shown path that builds a replacement.
            _channelFactory.Abort();
        }


        //============================================================
        public Process GetProcess()
        //============================================================
        {
            // Returns the process passed to the constructor, the same instance whose HasExited is
            // checked before each call.
            return _process;
        }


        //============================================================
        public long GetMaxReceivedMessageSize()
        //============================================================
        {
            // Returns the stored cap in bytes. After any SetMaxReceivedMessageSize call it matches
            // the binding of the current factory.
            return _maxReceivedMessageSize;
        }


        //============================================================
        public void SetMaxReceivedMessageSize(long maxReceivedMessageSize = 0)
        //============================================================
        {
            // Zero, a negative value or the default argument restores 4194304. For example
            // SetMaxReceivedMessageSize(-5) and SetMaxReceivedMessageSize() both reset to the
            // default, while 10000000 is stored as given.
            _maxReceivedMessageSize = (maxReceivedMessageSize > 0) ? maxReceivedMessageSize : DEFAULT_MAXRECEIVEDMESSAGESIZE;
            // The new size reaches the server only through a new binding, so the factory is
            // rebuilt here, and the old one is released.
            _channelFactory.Abort();
            // Calls still running on channels of the old factory are cut off by the Abort above,
            // so the size is best changed between calls.
            CreateChannelFactory();
        }


        //============================================================
        public int GetOperationTimeout()
        //============================================================
        {
            // Returns the timeout in seconds as an int, not as a TimeSpan.
            return _operationTimeout;
        }


        //============================================================
        public void SetOperationTimeout(int operationTimeout = 0)
        //============================================================
        {
            // Same rule as the size setter: a non-positive value or no argument restores 600
            // seconds. No factory rebuild is needed, because CreateClientChannel applies the
            // stored value to each new channel.
            _operationTimeout = (operationTimeout > 0) ? operationTimeout : DEFAULT_OPERATIONTIMEOUT;
        }


        //============================================================
        //
        private T InvokeWCF<T>(Func<IAPI, T> executeAPI, Func<Result, T> createExceptionResult)
        //
        //============================================================
        {
            // Runs one remote operation and never lets an exception escape to the caller.
            // executeAPI performs the call on a fresh channel, and its value is returned as is;
            // createExceptionResult turns a failure Result into the caller's expected type T.
            // exception holds the first failure seen, so it can be reported after both try blocks
            // have run.
            Exception exception = null;
            try
            {
                //----------
                using (IClientChannel channel = CreateClientChannel())
                //----------
                {
                    // This inner try catches failures of the call itself, such as a timeout, a
                    // server fault or a reply over the size cap, before the using block disposes
                    // the channel.
                    try
                    {
                        // A successful value is returned at once, and the channel is still
                        // disposed on the way out. If that disposal throws, the outer catch runs,
                        // and the value is dropped in favour of an Exception result.
                        return executeAPI((IAPI)channel);
                    }
                    catch (Exception exc)
                    {
                        // Recorded rather than rethrown so that disposal of the channel still
                        // runs. Disposing a channel that this failure has faulted can throw again,
                        // and that second exception must not hide this one.
                        exception = exc;
                    }
                }
            }
            catch (Exception exc)
            {
                // The outer catch sees failures from CreateClientChannel (for example an exited
                // process), from creating the channel and from disposing it. Keeping the first
                // exception means that a call failure followed by a disposal failure reports the
                // call failure.
                if (exception == null)
                {
                    exception = exc;
                }
            }

            // Reaching this point means one of the catch blocks ran, because a successful call
            // returns from inside the using block; exception is therefore set.
            Type excType = exception.GetType();

            // A plain System.Exception, such as the one thrown for an exited process, is reported
            // by its message alone. Any other type gets its full name appended: a TimeoutException
            // with message "The request timed out" becomes "The request timed out
            // [System.TimeoutException]".
            string details = excType.Equals(typeof(Exception))
                ? exception.Message
                : exception.Message + " [" + excType.FullName +"]";

            // The converter receives only the code and the details. Typed results built this way
            // carry the Result and nothing else, so callers must check ResultCode before reading
            // any payload.
            return createExceptionResult(
                new Result
                {
                    ResultCode = ResultCode.Exception,
                    Details = details
                }
            );
        }
        
        
        //============================================================
        //
        public bool TryPing()
        //
        //============================================================
        {
            // Returns true only when Ping reports Success. An exited process, a timeout or any
            // other exception gives an Exception code and false, and so does any other code the
            // remote side returns.
            return Ping().ResultCode == ResultCode.Success;
        }


        //#####################################################################
        // Wrappers for all WCF calls using the InvokeWCF method.
        // returns the expected result, or an ResultCode.Exception result if an exception occurred
        //#####################################################################
        private static Result Result(Result r)
        {
            // Identity converter for wrappers whose return type is Result itself: the failure
            // Result is returned unchanged. Each converter shares its name with the type it
            // builds, so a wrapper reads InvokeWCF(call, ResultType), and C# infers T from both
            // the lambda and the method group.
            return r;
        }

        /// <summary>
        /// The converters below share one pattern: a new typed result whose Result is the failure
        /// and whose other members keep their defaults. Callers must therefore test Result before
        /// reading the typed value.
        /// </summary>
        private static BooleanResult BooleanResult(Result r)
        {
            return new BooleanResult {Result = r};
        }

        private static IntegerResult IntegerResult(Result r)
        {
            return new IntegerResult {Result = r};
        }

        private static BoundsResult BoundsResult(Result r)
        {
            return new BoundsResult {Result = r};
        }

        private static StringResult StringResult(Result r)
        {
            return new StringResult { Result = r };
        }

        /// <summary>
        /// On failure, only the outer Result is set; no per-item data is present.
        /// </summary>
        private static ResultArrayResult ResultArrayResult(Result r)
        {
            return new ResultArrayResult {Result = r};
        }

        private static StringArrayResult StringArrayResult(Result r)
        {
            return new StringArrayResult {Result = r};
        }

        /// <summary>
        /// Shared by the completeness check, build and compile wrappers, which all return
        /// CompletenessResult.
        /// </summary>
        private static CompletenessResult CompletenessResult(Result r)
        {
            return new CompletenessResult {Result = r};
        }

        private static ProjectLoadResult ProjectLoadResult(Result r)
        {
            return new ProjectLoadResult {Result = r};
        }

        private static ImportTunablesResult ImportTunablesResult(Result r)
        {
            return new ImportTunablesResult {Result = r};
        }

        private static DatabaseImportResult DatabaseImportResult(Result r)
        {
            return new DatabaseImportResult {Result = r};
        }

        private static PublicationsResult PublicationsResult(Result r)
        {
            return new PublicationsResult {Result = r};
        }

        private static TemplatePropertiesResult TemplatePropertiesResult(Result r)
        {
            return new TemplatePropertiesResult {Result = r};
        }

        private static ProjectPropertiesResult ProjectPropertiesResult(Result r)
        {
            return new ProjectPropertiesResult {Result = r};
        }

        private static ModulePropertiesResult ModulePropertiesResult(Result r)
        {
            return new ModulePropertiesResult {Result = r};
        }

        private static SheetPropertiesResult SheetPropertiesResult(Result r)
        {
            return new SheetPropertiesResult {Result = r};
        }

        private static BlockPropertiesResult BlockPropertiesResult(Result r)
        {
            return new BlockPropertiesResult {Result = r};
        }

        private static FieldPropertiesResult FieldPropertiesResult(Result r)
        {
            return new FieldPropertiesResult {Result = r};
        }

        private static InputValueResult InputValueResult(Result r)
        {
            return new InputValueResult {Result = r};
        }

        private static ModuleExportSpecResult ModuleExportSpecResult(Result r)
        {
            return new ModuleExportSpecResult {Result = r};
        }

        private static ErrorResult ErrorResult(Result r)
        {
            // Used by the two error queries, one for a block and one for a full field name.
            return new ErrorResult {Result = r};
        }
        // ------------------------------------------------
        // Product Interface
        // ------------------------------------------------
        public Result Ping()
        {
            // The cheapest round trip: it opens a channel, calls Ping and disposes the channel. It
            // therefore checks both that the process is alive and that its endpoint answers, and
            // TryPing reduces the outcome to a bool.
            return InvokeWCF(ch => ch.Ping(), Result);
        }

        public Result EnableAPILog(string logFileName)
        {
            // Arguments are captured by the lambda and sent only when InvokeWCF runs it, which
            // happens synchronously inside this call. The same holds for every wrapper below.
            return InvokeWCF(ch => ch.EnableAPILog(logFileName), Result);
        }

        public Result DisableAPILog()
        {
            return InvokeWCF(ch => ch.DisableAPILog(), Result);
        }

        public Result EnableUserEditing()
        {
            return InvokeWCF(ch => ch.EnableUserEditing(), Result);
        }

        public Result DisableUserEditing()
        {
            return InvokeWCF(ch => ch.DisableUserEditing(), Result);
        }

        public Result EnablePrivilegedAPIFunctions(string account)
        {
            // The account string is passed through unchanged; nothing is checked or stored on this
            // side.
            return InvokeWCF(ch => ch.EnablePrivilegedAPIFunctions(account), Result);
        }

        public Result OLC_ReplaceWithArchivedRevision(int revisionNumber)
        {
            return InvokeWCF(ch => ch.OLC_ReplaceWithArchivedRevision(revisionNumber), Result);
        }

        public Result SetAlwaysOnTop()
        {
            return InvokeWCF(ch => ch.SetAlwaysOnTop(), Result);
        }

        public Result ResetAlwaysOnTop()
        {
            return InvokeWCF(ch => ch.ResetAlwaysOnTop(), Result);
        }

        public Result SetAlias(string alias)
        {
            // Paired with GetAlias and the Alias property. The value is not cached here, so
            // reading it back always costs another call.
            return InvokeWCF(ch => ch.SetAlias(alias), Result);
        }

        public StringResult GetAlias()
        {
            return InvokeWCF(ch => ch.GetAlias(), StringResult);
        }

        public Result CloseDialogs()
        {
            return InvokeWCF(ch => ch.CloseDialogs(), Result);
        }

        public Result Close()
        {
            // Sends Close to the remote side over a normal channel. The client's own factory is
            // left as it is; DisconnectClient is a separate step.
            return InvokeWCF(ch => ch.Close(), Result);
        }

        // ------------------------------------------------
        // NG_API features
        // ------------------------------------------------
        public StringResult GetGAPVersion()
        {
            // Only the Result member is set when this call fails; a version string is present only
            // on success.
            return InvokeWCF(ch => ch.GetGAPVersion(), StringResult);
        }

        // ------------------------------------------------
        // Project level
        // ------------------------------------------------
        public ProjectPropertiesResult GetProjectProperties()
        {
            // Fetches the project properties in one round trip. Because each wrapper opens its own
            // channel, this costs less than calling several of the single-value getters below.
            return InvokeWCF(ch => ch.GetProjectProperties(), ProjectPropertiesResult);
        }

        public StringResult ProjectFileName
        {
            // Like Alias, a property that makes a remote call on every read and can return an
            // Exception result.
            get { return GetProjectFileName(); }
        }

        public StringResult GetProjectFileName()
        {
            return InvokeWCF(ch => ch.GetProjectFileName(), StringResult);
        }

        public StringArrayResult GetProjectChangeLog()
        {
            // The project change log comes back as a string array, while GetModuleChangeLog and
            // GetSheetChangeLog below return a single StringResult.
            return InvokeWCF(ch => ch.GetProjectChangeLog(), StringArrayResult);
        }

        public PublicationsResult GetProjectPublications()
        {
            return InvokeWCF(ch => ch.GetProjectPublications(), PublicationsResult);
        }

        public BooleanResult IsProjectPublished()
        {
            return InvokeWCF(ch => ch.IsProjectPublished(), BooleanResult);
        }

        public BooleanResult HasProjectBeenPublished()
        {
            return InvokeWCF(ch => ch.HasProjectBeenPublished(), BooleanResult);
        }

        public StringResult PublishProject(string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            // The four arguments are sent unchanged and the reply is a StringResult rather than a
            // plain Result; the same shape recurs for module and module parameterization
            // publishing.
            return InvokeWCF(ch => ch.PublishProject(revision, approval, description, discardChangeLogOnFirstPublish), StringResult);
        }

        public Result UnPublishProject()
        {
            return InvokeWCF(ch => ch.UnPublishProject(), Result);
        }

        public StringResult GetCoderExecutablePath()
        {
            return InvokeWCF(ch => ch.GetCoderExecutablePath(), StringResult);
        }

        public StringResult GetNetsimCoderExecutablePath()
        {
            return InvokeWCF(ch => ch.GetNetsimCoderExecutablePath(), StringResult);
        }

        public StringResult GetCdrFileSpec()
        {
            return InvokeWCF(ch => ch.GetCdrFileSpec(), StringResult);
        }

        public Result SetCdrFileSpec(string fileSpec)
        {
            return InvokeWCF(ch => ch.SetCdrFileSpec(fileSpec), Result);
        }

        public StringResult GetCdrFilePath()
        {
            return InvokeWCF(ch => ch.GetCdrFilePath(), StringResult);
        }

        public TemplatePropertiesResult GetTemplateProperties()
        {
            return InvokeWCF(ch => ch.GetTemplateProperties(), TemplatePropertiesResult);
        }

        public StringArrayResult GetAllTemplateBlockTypes(bool includeRestrictedBlockTypes)
        {
            // The flag is sent as given. GetRestrictedBlockTypes in the template section lists the
            // restricted types on their own.
            return InvokeWCF(ch => ch.GetAllTemplateBlockTypes(includeRestrictedBlockTypes), StringArrayResult);
        }
        
        public StringArrayResult GetModuleNames()
        {
            return InvokeWCF(ch => ch.GetModuleNames(), StringArrayResult);
        }

        public StringArrayResult GetModuleGroupItemNames(int rootItemNumber)
        {
            // Module group calls come in two forms: keyed by rootItemNumber, or by a module name,
            // as in the ...At and ...Containing variants below.
            return InvokeWCF(ch => ch.GetModuleGroupItemNames(rootItemNumber), StringArrayResult);
        }

        public StringArrayResult GetModuleGroupPaths()
        {
            return InvokeWCF(ch => ch.GetModuleGroupPaths(), StringArrayResult);
        }

        public Result SetModuleGroupPaths(string[] moduleGroupPaths)
        {
            // The array reference is captured by the lambda and serialized when the request is
            // sent, so it is read during this call only.
            return InvokeWCF(ch => ch.SetModuleGroupPaths(moduleGroupPaths), Result);
        }

        public Result CreateModuleGroup(int rootItemNumber, string groupName, string[] moduleNames)
        {
            return InvokeWCF(ch => ch.CreateModuleGroup(rootItemNumber, groupName, moduleNames), Result);
        }

        public Result CreateModuleGroupAt(string moduleName, string groupName, string[] moduleNames)
        {
            return InvokeWCF(ch => ch.CreateModuleGroupAt(moduleName, groupName, moduleNames), Result);
        }

        public Result RenameModuleGroup(int rootItemNumber, string newName)
        {
            return InvokeWCF(ch => ch.RenameModuleGroup(rootItemNumber, newName), Result);
        }

        public Result RenameModuleGroupContaining(string moduleName, string newName)
        {
            return InvokeWCF(ch => ch.RenameModuleGroupContaining(moduleName, newName), Result);
        }

        public Result DissolveModuleGroup(int rootItemNumber)
        {
            return InvokeWCF(ch => ch.DissolveModuleGroup(rootItemNumber), Result);
        }

        public Result DissolveModuleGroupContaining(string moduleName)
        {
            return InvokeWCF(ch => ch.DissolveModuleGroupContaining(moduleName), Result);
        }

        public Result OpenProject(string fileName)
        {
            // The file name is sent as given; no path resolution or existence check happens on
            // this side.
            return InvokeWCF(ch => ch.OpenProject(fileName), Result);
        }

        public ProjectLoadResult CoerceConvertProject(string fileName, string templateFileName)
        {
            // Returns a ProjectLoadResult instead of a plain Result. When the transport fails, it
            // carries only the Result.
            return InvokeWCF(ch => ch.CoerceConvertProject(fileName, templateFileName), ProjectLoadResult);
        }

        public Result SaveProject(string saveComments = null)
        {
            // The default null is sent as null; no empty string is substituted here. SaveProjectAs
            // follows the same rule.
            return InvokeWCF(ch => ch.SaveProject(saveComments), Result);
        }

        public Result SaveProjectAs(string fileName, string saveComments = null)
        {
            return InvokeWCF(ch => ch.SaveProjectAs(fileName, saveComments), Result);
        }

        public BooleanResult GetExternalMode()
        {
            return InvokeWCF(ch => ch.GetExternalMode(), BooleanResult);
        }

        public Result SetExternalMode(bool set)
        {
            // Paired with GetExternalMode. The flag lives on the remote side, so its value is only
            // known after another round trip.
            return InvokeWCF(ch => ch.SetExternalMode(set), Result);
        }

        public StringResult GetProjectCoverSheetSize()
        {
            return InvokeWCF(ch => ch.GetProjectCoverSheetSize(), StringResult);
        }

        public Result SetProjectCoverSheetSize(string sizeName)
        {
            return InvokeWCF(ch => ch.SetProjectCoverSheetSize(sizeName), Result);
        }

        /// <summary>
        /// The project-level text getters and setters that follow each make their own call, so
        /// reading and then writing a value takes two separate round trips.
        /// </summary>
        public StringResult GetProjectTitle()
        {
            return InvokeWCF(ch => ch.GetProjectTitle(), StringResult);
        }

        public Result SetProjectTitle(string title)
        {
            return InvokeWCF(ch => ch.SetProjectTitle(title), Result);
        }

        public StringResult GetProjectCompanyName()
        {
            return InvokeWCF(ch => ch.GetProjectCompanyName(), StringResult);
        }

        public Result SetProjectCompanyName(string companyName)
        {
            return InvokeWCF(ch => ch.SetProjectCompanyName(companyName), Result);
        }

        public StringResult GetProjectCompanyInfo()
        {
            return InvokeWCF(ch => ch.GetProjectCompanyInfo(), StringResult);
        }

        public Result SetProjectCompanyInfo(string companyInfo)
        {
            return InvokeWCF(ch => ch.SetProjectCompanyInfo(companyInfo), Result);
        }

        public StringResult GetProjectProjectNumber()
        {
            return InvokeWCF(ch => ch.GetProjectProjectNumber(), StringResult);
        }

        public Result SetProjectProjectNumber(string projectNumber)
        {
            return InvokeWCF(ch => ch.SetProjectProjectNumber(projectNumber), Result);
        }

        public StringResult GetProjectItemNumber()
        {
            return InvokeWCF(ch => ch.GetProjectItemNumber(), StringResult);
        }

        public Result SetProjectItemNumber(string itemNumber)
        {
            return InvokeWCF(ch => ch.SetProjectItemNumber(itemNumber), Result);
        }

        public StringResult GetProjectCodeIdentNo()
        {
            return InvokeWCF(ch => ch.GetProjectCodeIdentNo(), StringResult);
        }

        public Result SetProjectCodeIdentNo(string codeIdentNo)
        {
            return InvokeWCF(ch => ch.SetProjectCodeIdentNo(codeIdentNo), Result);
        }

        public StringResult GetProjectComments()
        {
            return InvokeWCF(ch => ch.GetProjectComments(), StringResult);
        }

        public Result SetProjectComments(string comments)
        {
            return InvokeWCF(ch => ch.SetProjectComments(comments), Result);
        }

        public StringResult GetProjectCoverSheetNotice()
        {
            return InvokeWCF(ch => ch.GetProjectCoverSheetNotice(), StringResult);
        }

        public Result SetProjectCoverSheetNotice(string coverSheetNotice)
        {
            return InvokeWCF(ch => ch.SetProjectCoverSheetNotice(coverSheetNotice), Result);
        }

        public StringResult InsertNewModule(int rootItemNumber, int groupModuleNumber, string newModuleName)
        {
            // Calls that create a module, and RenameModule, return a StringResult rather than a
            // plain Result. On failure, only Result is set.
            return InvokeWCF(ch => ch.InsertNewModule(rootItemNumber, groupModuleNumber, newModuleName), StringResult);
        }

        public StringResult InsertNewModuleBefore(string moduleName, string newModuleName)
        {
            return InvokeWCF(ch => ch.InsertNewModuleBefore(moduleName, newModuleName), StringResult);
        }

        public StringResult InsertNewModuleAfter(string moduleName, string newModuleName)
        {
            return InvokeWCF(ch => ch.InsertNewModuleAfter(moduleName, newModuleName), StringResult);
        }

        public StringResult AppendNewModule(string newModuleName)
        {
            return InvokeWCF(ch => ch.AppendNewModule(newModuleName), StringResult);
        }

        public Result DeleteModule(string moduleName)
        {
            return InvokeWCF(ch => ch.DeleteModule(moduleName), Result);
        }

        public Result MergeModule(string sourceModuleName, string destinationModuleName, int destinationSheetNumber)
        {
            return InvokeWCF(ch => ch.MergeModule(sourceModuleName, destinationModuleName, destinationSheetNumber), Result);
        }

        public Result SplitModule(string moduleName, string splitModuleName, int splitSheetNumber)
        {
            return InvokeWCF(ch => ch.SplitModule(moduleName, splitModuleName, splitSheetNumber), Result);
        }

        public Result TransferSheets(string sourceModuleName, int sourceSheetNumber, string destinationModuleName, int destinationSheetNumber, int transferCount)
        {
            // The five arguments go to the remote call in the order shown. No sheet number or
            // count is range-checked on this side, here or in any other wrapper.
            return InvokeWCF(ch => ch.TransferSheets(sourceModuleName, sourceSheetNumber, destinationModuleName, destinationSheetNumber, transferCount), Result);
        }

        public StringResult RenameModule(string moduleName, string newName)
        {
            return InvokeWCF(ch => ch.RenameModule(moduleName, newName), StringResult);
        }

        public Result UnlockModule(string moduleName, string password)
        {
            // The password is sent as a plain string argument, like every other parameter.
            return InvokeWCF(ch => ch.UnlockModule(moduleName, password), Result);
        }

        public Result SetModulePassword(string moduleName, string password)
        {
            return InvokeWCF(ch => ch.SetModulePassword(moduleName, password), Result);
        }

        public Result LockModule(string moduleName)
        {
            return InvokeWCF(ch => ch.LockModule(moduleName), Result);
        }

        public Result SetDisallowBuildWhenLocked(string moduleName, bool disallow)
        {
            return InvokeWCF(ch => ch.SetDisallowBuildWhenLocked(moduleName, disallow), Result);
        }

        public BooleanResult GetDisallowBuildWhenLocked(string moduleName)
        {
            return InvokeWCF(ch => ch.GetDisallowBuildWhenLocked(moduleName), BooleanResult);
        }

        public Result SetModuleSheetsAllowViewWhenLocked(string moduleName, bool allowView)
        {
            return InvokeWCF(ch => ch.SetModuleSheetsAllowViewWhenLocked(moduleName, allowView), Result);
        }

        public Result ImportModule(string fileName)
        {
            return InvokeWCF(ch => ch.ImportModule(fileName), Result);
        }

        public ResultArrayResult UpdateModulesFromFolder(string folderPath, bool xml)
        {
            // UpdateModulesFromFolder, ExportAllModules, ExportProject and ExportToDB return a
            // ResultArrayResult. A transport exception yields one that has only the outer Result
            // set.
            return InvokeWCF(ch => ch.UpdateModulesFromFolder(folderPath, xml), ResultArrayResult);
        }

        public Result ExportModule(string moduleName, string fileName, bool xml = false)
        {
            // When omitted, xml defaults to false; ExportAllModules uses the same default.
            return InvokeWCF(ch => ch.ExportModule(moduleName, fileName, xml), Result);
        }

        public ResultArrayResult ExportAllModules(string folderPath, bool xml = false)
        {
            return InvokeWCF(ch => ch.ExportAllModules(folderPath, xml), ResultArrayResult);
        }

        public ModuleExportSpecResult GetDefaultModuleExportSpec(string moduleName)
        {
            // Returns the spec wrapped in a ModuleExportSpecResult. On failure no spec is present,
            // only the Result.
            return InvokeWCF(ch => ch.GetDefaultModuleExportSpec(moduleName), ModuleExportSpecResult);
        }

        public Result ExportModuleBySpec(string exportFileName, ModuleExportSpec exportSpec)
        {
            // The spec object is captured by the lambda and serialized with the request as given.
            return InvokeWCF(ch => ch.ExportModuleBySpec(exportFileName, exportSpec), Result);
        }

        public Result ExportModuleSheets(string moduleName, string fileName, int startSheetNumber, int exportSheetCount, bool xml)
        {
            return InvokeWCF(ch => ch.ExportModuleSheets(moduleName, fileName, startSheetNumber, exportSheetCount, xml), Result);
        }

        public Result ExportModuleParameterization(string moduleName, string fileName)
        {
            return InvokeWCF(ch => ch.ExportModuleParameterization(moduleName, fileName), Result);
        }

        public Result ImportModuleParameterization(string moduleName, string fileName)
        {
            return InvokeWCF(ch => ch.ImportModuleParameterization(moduleName, fileName), Result);
        }

        public ResultArrayResult ExportProject(string fileName, ModuleExportSpec[] exportSpecs)
        {
            // Each element of exportSpecs is sent as given; the array is not checked for nulls or
            // duplicates here.
            return InvokeWCF(ch => ch.ExportProject(fileName, exportSpecs), ResultArrayResult);
        }

        public ResultArrayResult ExportToDB(string databasePath)
        {
            return InvokeWCF(ch => ch.ExportToDB(databasePath), ResultArrayResult);
        }

        public DatabaseImportResult ImportFromTblQueryInDB(string databasePath)
        {
            // Returns a DatabaseImportResult. When the transport fails, it carries only the
            // Result.
            return InvokeWCF(ch => ch.ImportFromTblQueryInDB(databasePath), DatabaseImportResult);
        }

        public ImportTunablesResult ImportTunables(string fileName, bool update)
        {
            return InvokeWCF(ch => ch.ImportTunables(fileName, update), ImportTunablesResult);
        }

        public CompletenessResult PerformCompletenessCheck()
        {
            return InvokeWCF(ch => ch.PerformCompletenessCheck(), CompletenessResult);
        }

        public CompletenessResult BuildCdrFile(string arguments)
        {
            // These calls share the single operation timeout with every other call. With the
            // default, a reply that has not arrived after 600 seconds ends in an Exception result,
            // and SetOperationTimeout changes that for later calls.
            return InvokeWCF(ch => ch.BuildCdrFile(arguments), CompletenessResult);
        }

        public CompletenessResult BuildOlcCdrFile()
        {
            return InvokeWCF(ch => ch.BuildOlcCdrFile(), CompletenessResult);
        }

        public CompletenessResult Compile(string arguments)
        {
            return InvokeWCF(ch => ch.Compile(arguments), CompletenessResult);
        }

        public Result GotoLocation(string moduleName, int sheetNumber, float x, float y, float width, float height)
        {
            // The four float coordinates are passed through unchanged, unlike CreateBlock and
            // SetBlockLocation, which take int positions.
            return InvokeWCF(ch => ch.GotoLocation(moduleName, sheetNumber, x, y, width, height), Result);
        }

        public Result GotoBlock(string blockName)
        {
            return InvokeWCF(ch => ch.GotoBlock(blockName), Result);
        }

        public Result GotoField(string fieldName, bool openBlockProperties)
        {
            return InvokeWCF(ch => ch.GotoField(fieldName, openBlockProperties), Result);
        }

        public Result OpenBlockProperties(string blockName, string fieldName)
        {
            return InvokeWCF(ch => ch.OpenBlockProperties(blockName, fieldName), Result);
        }

        public BooleanResult IsMonitoring()
        {
            // Monitoring state is held by the remote side; each start or stop variant below is a
            // separate call.
            return InvokeWCF(ch => ch.IsMonitoring(), BooleanResult);
        }

        public Result StartMonitoring()
        {
            return InvokeWCF(ch => ch.StartMonitoring(), Result);
        }

        public Result StartMonitoring_SOS(string controlName)
        {
            return InvokeWCF(ch => ch.StartMonitoring_SOS(controlName), Result);
        }

        public Result StartMonitoring_Servlink(string ip)
        {
            return InvokeWCF(ch => ch.StartMonitoring_Servlink(ip), Result);
        }

        public Result StartMonitoring_ServlinkRedundant(string leftIP, string rightIP, RedundantCPULabel leftRight)
        {
            // leftRight is a RedundantCPULabel value and is sent as is, together with both address
            // strings.
            return InvokeWCF(ch => ch.StartMonitoring_ServlinkRedundant(leftIP, rightIP, leftRight), Result);
        }

        public Result StopMonitoring()
        {
            return InvokeWCF(ch => ch.StopMonitoring(), Result);
        }

        // Module level:
        public PublicationsResult GetModulePublications(string moduleName)
        {
            // The module-level publication calls mirror the project-level ones, adding a
            // moduleName and keeping the same result types.
            return InvokeWCF(ch => ch.GetModulePublications(moduleName), PublicationsResult);
        }

        public BooleanResult IsModulePublished(string moduleName)
        {
            return InvokeWCF(ch => ch.IsModulePublished(moduleName), BooleanResult);
        }

        public BooleanResult HasModuleBeenPublished(string moduleName)
        {
            return InvokeWCF(ch => ch.HasModuleBeenPublished(moduleName), BooleanResult);
        }

        public StringResult PublishModule(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            return InvokeWCF(ch => ch.PublishModule(moduleName, revision, approval, description, discardChangeLogOnFirstPublish), StringResult);
        }

        public Result UnPublishModule(string moduleName)
        {
            return InvokeWCF(ch => ch.UnPublishModule(moduleName), Result);
        }

        public StringResult GetModuleChangeLog(string moduleName)
        {
            // The module change log arrives as one StringResult, unlike the project change log,
            // which is an array.
            return InvokeWCF(ch => ch.GetModuleChangeLog(moduleName), StringResult);
        }

        public StringArrayResult GetModuleInputReferences(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleInputReferences(moduleName), StringArrayResult);
        }

        public StringArrayResult GetModuleOutputReferences(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleOutputReferences(moduleName), StringArrayResult);
        }

        public StringArrayResult GetModuleDefaultedReferenceInputpoints(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleDefaultedReferenceInputpoints(moduleName), StringArrayResult);
        }

        public ModulePropertiesResult GetModuleProperties(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleProperties(moduleName), ModulePropertiesResult);
        }

        public IntegerResult GetNumSheets(string moduleName)
        {
            // The sheet count comes back in an IntegerResult. On failure, only Result is set.
            return InvokeWCF(ch => ch.GetNumSheets(moduleName), IntegerResult);
        }

        public StringResult GetModuleCoverSheetSize(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleCoverSheetSize(moduleName), StringResult);
        }

        public Result SetModuleCoverSheetSize(string moduleName, string sizeName)
        {
            return InvokeWCF(ch => ch.SetModuleCoverSheetSize(moduleName, sizeName), Result);
        }

        public StringResult GetModuleTitle(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleTitle(moduleName), StringResult);
        }

        public Result SetModuleTitle(string moduleName, string sizeName)
        {
            return InvokeWCF(ch => ch.SetModuleTitle(moduleName, sizeName), Result);
        }

        public StringResult GetModuleCompanyName(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleCompanyName(moduleName), StringResult);
        }

        public Result SetModuleCompanyName(string moduleName, string companyName)
        {
            return InvokeWCF(ch => ch.SetModuleCompanyName(moduleName, companyName), Result);
        }

        public StringResult GetModuleCompanyInfo(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleCompanyInfo(moduleName), StringResult);
        }

        public Result SetModuleCompanyInfo(string moduleName, string companyInfo)
        {
            return InvokeWCF(ch => ch.SetModuleCompanyInfo(moduleName, companyInfo), Result);
        }

        public StringResult GetModuleProjectNumber(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleProjectNumber(moduleName), StringResult);
        }

        public Result SetModuleProjectNumber(string moduleName, string projectNumber)
        {
            return InvokeWCF(ch => ch.SetModuleProjectNumber(moduleName, projectNumber), Result);
        }

        public StringResult GetModuleItemNumber(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleItemNumber(moduleName), StringResult);
        }

        public Result SetModuleItemNumber(string moduleName, string itemNumber)
        {
            return InvokeWCF(ch => ch.SetModuleItemNumber(moduleName, itemNumber), Result);
        }

        public StringResult GetModuleCodeIdentNo(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleCodeIdentNo(moduleName), StringResult);
        }

        public Result SetModuleCodeIdentNo(string moduleName, string codeIdentNo)
        {
            return InvokeWCF(ch => ch.SetModuleCodeIdentNo(moduleName, codeIdentNo), Result);
        }

        public StringResult GetModuleComments(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleComments(moduleName), StringResult);
        }

        public Result SetModuleComments(string moduleName, string comments)
        {
            return InvokeWCF(ch => ch.SetModuleComments(moduleName, comments), Result);
        }

        public StringResult GetModuleCoverSheetNotice(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleCoverSheetNotice(moduleName), StringResult);
        }

        public Result SetModuleCoverSheetNotice(string moduleName, string coverSheetNotice)
        {
            return InvokeWCF(ch => ch.SetModuleCoverSheetNotice(moduleName, coverSheetNotice), Result);
        }

        public StringResult GetModuleSheetNotice(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleSheetNotice(moduleName), StringResult);
        }

        public Result SetModuleSheetNotice(string moduleName, string sheetNotice)
        {
            return InvokeWCF(ch => ch.SetModuleSheetNotice(moduleName, sheetNotice), Result);
        }

        public Result InsertSheet(string moduleName, int sheetNumber, string sizeName, string sheetCategory, string sheetDescription)
        {
            // The sheet number, size name, category and description are all sent unchanged.
            return InvokeWCF(ch => ch.InsertSheet(moduleName, sheetNumber, sizeName, sheetCategory, sheetDescription), Result);
        }

        public Result DeleteSheet(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.DeleteSheet(moduleName, sheetNumber), Result);
        }

        public Result DeleteSheetRange(string moduleName, int startSheetNumber, int count)
        {
            return InvokeWCF(ch => ch.DeleteSheetRange(moduleName, startSheetNumber, count), Result);
        }

        public Result SetSheetNumbers(string moduleName, int[] newSheetNumbers)
        {
            // The int array is captured and sent as given; nothing here checks its length against
            // GetNumSheets.
            return InvokeWCF(ch => ch.SetSheetNumbers(moduleName, newSheetNumbers), Result);
        }

        public Result MoveSheet(string moduleName, int sourceSheetNumber, int destinationSheetNumber)
        {
            return InvokeWCF(ch => ch.MoveSheet(moduleName, sourceSheetNumber, destinationSheetNumber), Result);
        }

        public SheetPropertiesResult GetSheetProperties(string moduleName, int sheetNumber)
        {
            // Returns all properties of one sheet in a single call, cheaper than the separate
            // sheet getters that follow.
            return InvokeWCF(ch => ch.GetSheetProperties(moduleName, sheetNumber), SheetPropertiesResult);
        }

        public StringResult GetSheetChangeLog(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetChangeLog(moduleName, sheetNumber), StringResult);
        }

        public StringResult GetSheetCategory(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetCategory(moduleName, sheetNumber), StringResult);
        }

        public Result SetSheetCategory(string moduleName, int sheetNumber, string category)
        {
            return InvokeWCF(ch => ch.SetSheetCategory(moduleName, sheetNumber, category), Result);
        }

        public StringResult GetSheetDescription(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetDescription(moduleName, sheetNumber), StringResult);
        }

        public Result SetSheetDescription(string moduleName, int sheetNumber, string description)
        {
            return InvokeWCF(ch => ch.SetSheetDescription(moduleName, sheetNumber, description), Result);
        }

        public StringResult GetSheetLongDescription(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetLongDescription(moduleName, sheetNumber), StringResult);
        }

        public Result SetSheetLongDescription(string moduleName, int sheetNumber, string description)
        {
            return InvokeWCF(ch => ch.SetSheetLongDescription(moduleName, sheetNumber, description), Result);
        }

        public StringResult GetSheetComments(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetComments(moduleName, sheetNumber), StringResult);
        }

        public Result SetSheetComments(string moduleName, int sheetNumber, string description)
        {
            return InvokeWCF(ch => ch.SetSheetComments(moduleName, sheetNumber, description), Result);
        }

        public StringResult GetSheetSize(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetSize(moduleName, sheetNumber), StringResult);
        }

        public Result SetSheetSize(string moduleName, int sheetNumber, string sizeName)
        {
            return InvokeWCF(ch => ch.SetSheetSize(moduleName, sheetNumber, sizeName), Result);
        }

        public BooleanResult GetSheetAllowViewWhenLocked(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetSheetAllowViewWhenLocked(moduleName, sheetNumber), BooleanResult);
        }

        public Result SetSheetAllowViewWhenLocked(string moduleName, int sheetNumber, bool allowView)
        {
            return InvokeWCF(ch => ch.SetSheetAllowViewWhenLocked(moduleName, sheetNumber, allowView), Result);
        }

        // Module parameterization level:
        public PublicationsResult GetModuleParameterizationPublications(string moduleName)
        {
            // The module parameterization publication calls mirror the module-level set, with the
            // same argument and result shapes.
            return InvokeWCF(ch => ch.GetModuleParameterizationPublications(moduleName), PublicationsResult);
        }

        public BooleanResult IsModuleParameterizationPublished(string moduleName)
        {
            return InvokeWCF(ch => ch.IsModuleParameterizationPublished(moduleName), BooleanResult);
        }

        public BooleanResult HasModuleParameterizationBeenPublished(string moduleName)
        {
            return InvokeWCF(ch => ch.HasModuleParameterizationBeenPublished(moduleName), BooleanResult);
        }

        public StringResult PublishModuleParameterization(string moduleName, string revision, string approval, string description, bool discardChangeLogOnFirstPublish)
        {
            return InvokeWCF(ch => ch.PublishModuleParameterization(moduleName, revision, approval, description, discardChangeLogOnFirstPublish), StringResult);
        }

        public Result UnPublishModuleParameterization(string moduleName)
        {
            return InvokeWCF(ch => ch.UnPublishModuleParameterization(moduleName), Result);
        }

        public StringResult GetModuleParameterizationChangeLog(string moduleName)
        {
            return InvokeWCF(ch => ch.GetModuleParameterizationChangeLog(moduleName), StringResult);
        }

        // Block level:
        public StringArrayResult GetBlockNames()
        {
            // Block names can be listed at three scopes: the whole project, one module or one
            // sheet of a module.
            return InvokeWCF(ch => ch.GetBlockNames(), StringArrayResult);
        }

        public StringArrayResult GetBlockNamesForModule(string moduleName)
        {
            return InvokeWCF(ch => ch.GetBlockNamesForModule(moduleName), StringArrayResult);
        }

        public StringArrayResult GetBlockNamesForSheet(string moduleName, int sheetNumber)
        {
            return InvokeWCF(ch => ch.GetBlockNamesForSheet(moduleName, sheetNumber), StringArrayResult);
        }

        public StringArrayResult GetBlockInputFields(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockInputFields(blockName), StringArrayResult);
        }

        public StringArrayResult GetBlockOutputFields(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockOutputFields(blockName), StringArrayResult);
        }

        public BlockPropertiesResult GetBlockProperties(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockProperties(blockName), BlockPropertiesResult);
        }

        public FieldPropertiesResult GetFieldProperties(string fullFieldName)
        {
            // Field calls take a full field name, while block calls take a block name.
            // GetBlockName takes a full field name and returns a StringResult.
            return InvokeWCF(ch => ch.GetFieldProperties(fullFieldName), FieldPropertiesResult);
        }

        public StringResult GetBlockName(string fullFieldName)
        {
            return InvokeWCF(ch => ch.GetBlockName(fullFieldName), StringResult);
        }

        public StringArrayResult GetBlockInputValues(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockInputValues(blockName), StringArrayResult);
        }

        public ErrorResult GetBlockErrors(string blockName)
        {
            // Returns an ErrorResult; GetFieldErrors below uses the same type for a single field.
            return InvokeWCF(ch => ch.GetBlockErrors(blockName), ErrorResult);
        }

        public ErrorResult GetFieldErrors(string fullFieldName)
        {
            return InvokeWCF(ch => ch.GetFieldErrors(fullFieldName), ErrorResult);
        }

        public BooleanResult IsInputField(string fullFieldName)
        {
            return InvokeWCF(ch => ch.IsInputField(fullFieldName), BooleanResult);
        }

        public BooleanResult IsReferencingField(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.IsReferencingField(fullInputFieldName), BooleanResult);
        }

        public StringResult GetReferencedFieldName(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.GetReferencedFieldName(fullInputFieldName), StringResult);
        }

        public IntegerResult GetNumReferencingInputFields(string fullFieldName)
        {
            // The count comes back in an IntegerResult, while GetReferencingInputFieldNames below
            // returns the names themselves as an array.
            return InvokeWCF(ch => ch.GetNumReferencingInputFields(fullFieldName), IntegerResult);
        }

        public StringArrayResult GetReferencingInputFieldNames(string fullFieldName)
        {
            return InvokeWCF(ch => ch.GetReferencingInputFieldNames(fullFieldName), StringArrayResult);
        }

        public StringArrayResult GetBlockInputReferences(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockInputReferences(blockName), StringArrayResult);
        }

        public StringArrayResult GetBlockOutputReferences(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockOutputReferences(blockName), StringArrayResult);
        }

        public StringArrayResult GetUnresolvedInputs()
        {
            return InvokeWCF(ch => ch.GetUnresolvedInputs(), StringArrayResult);
        }

        public StringResult GetRategroup(string blockName)
        {
            // The block attribute getters and setters below come in pairs, each making its own
            // call. A read-modify-write therefore takes two round trips, and nothing here holds
            // the value between them.
            return InvokeWCF(ch => ch.GetRategroup(blockName), StringResult);
        }

        public Result SetRategroup(string blockName, string value)
        {
            return InvokeWCF(ch => ch.SetRategroup(blockName, value), Result);
        }

        public BooleanResult GetDisallowConstant(string blockName)
        {
            return InvokeWCF(ch => ch.GetDisallowConstant(blockName), BooleanResult);
        }

        public Result SetDisallowConstant(string blockName, bool disallow)
        {
            return InvokeWCF(ch => ch.SetDisallowConstant(blockName, disallow), Result);
        }

        public BooleanResult GetDisallowTunable(string blockName)
        {
            return InvokeWCF(ch => ch.GetDisallowTunable(blockName), BooleanResult);
        }

        public Result SetDisallowTunable(string blockName, bool disallow)
        {
            return InvokeWCF(ch => ch.SetDisallowTunable(blockName, disallow), Result);
        }

        public BooleanResult GetDisallowReference(string blockName)
        {
            return InvokeWCF(ch => ch.GetDisallowReference(blockName), BooleanResult);
        }

        public Result SetDisallowReference(string blockName, bool disallow)
        {
            return InvokeWCF(ch => ch.SetDisallowReference(blockName, disallow), Result);
        }

        public StringResult GetLiteralValues(string blockName)
        {
            // Literal values travel as one string in both directions, not as an array.
            return InvokeWCF(ch => ch.GetLiteralValues(blockName), StringResult);
        }

        public Result SetLiteralValues(string blockName, string values)
        {
            return InvokeWCF(ch => ch.SetLiteralValues(blockName, values), Result);
        }

        public StringResult GetLowUserLimit(string blockName)
        {
            // User limits and the default and expected values are exchanged as strings, whatever
            // their numeric type is on the remote side.
            return InvokeWCF(ch => ch.GetLowUserLimit(blockName), StringResult);
        }

        public Result SetLowUserLimit(string blockName, string value)
        {
            return InvokeWCF(ch => ch.SetLowUserLimit(blockName, value), Result);
        }

        public StringResult GetHighUserLimit(string blockName)
        {
            return InvokeWCF(ch => ch.GetHighUserLimit(blockName), StringResult);
        }

        public Result SetHighUserLimit(string blockName, string value)
        {
            return InvokeWCF(ch => ch.SetHighUserLimit(blockName, value), Result);
        }

        public StringResult GetUserDefaultValue(string blockName)
        {
            return InvokeWCF(ch => ch.GetUserDefaultValue(blockName), StringResult);
        }

        public Result SetUserDefaultValue(string blockName, string value)
        {
            return InvokeWCF(ch => ch.SetUserDefaultValue(blockName, value), Result);
        }

        public StringResult GetExpectedReferenceValue(string blockName)
        {
            return InvokeWCF(ch => ch.GetExpectedReferenceValue(blockName), StringResult);
        }

        public Result SetExpectedReferenceValue(string blockName, string value)
        {
            return InvokeWCF(ch => ch.SetExpectedReferenceValue(blockName, value), Result);
        }

        public BooleanResult GetInputParameterizationDisabled(string blockName)
        {
            return InvokeWCF(ch => ch.GetInputParameterizationDisabled(blockName), BooleanResult);
        }

        public Result SetInputParameterizationDisabled(string blockName, bool value)
        {
            return InvokeWCF(ch => ch.SetInputParameterizationDisabled(blockName, value), Result);
        }

        public BoundsResult GetBlockBounds(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockBounds(blockName), BoundsResult);
        }

        public BoundsResult SetBlockLocation(string blockName, int x, int y)
        {
            // Returns a BoundsResult rather than a plain Result, so a bounds value can come back
            // from the move itself.
            return InvokeWCF(ch => ch.SetBlockLocation(blockName, x, y), BoundsResult);
        }

        public StringResult GetBlockType(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockType(blockName), StringResult);
        }

        public StringResult GetUniqueBlockType(string blockName)
        {
            return InvokeWCF(ch => ch.GetUniqueBlockType(blockName), StringResult);
        }

        public BooleanResult IsUserBlock(string blockName)
        {
            return InvokeWCF(ch => ch.IsUserBlock(blockName), BooleanResult);
        }

        public BooleanResult IsCUserBlock(string blockName)
        {
            // Like the other Is... queries, the answer is a BooleanResult whose flag is meaningful
            // only when Result reports success.
            return InvokeWCF(ch => ch.IsCUserBlock(blockName), BooleanResult);
        }

        public StringResult GetBlockDescription(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockDescription(blockName), StringResult);
        }

        public Result SetBlockDescription(string blockName, string description)
        {
            return InvokeWCF(ch => ch.SetBlockDescription(blockName, description), Result);
        }

        public StringResult GetBlockGroup(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockGroup(blockName), StringResult);
        }

        public Result SetBlockGroup(string blockName, string group)
        {
            return InvokeWCF(ch => ch.SetBlockGroup(blockName, group), Result);
        }

        public StringResult GetBlockUsage(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockUsage(blockName), StringResult);
        }

        public Result SetBlockUsage(string blockName, string usage)
        {
            return InvokeWCF(ch => ch.SetBlockUsage(blockName, usage), Result);
        }

        public StringResult GetBlockUnits(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockUnits(blockName), StringResult);
        }

        public Result SetBlockUnits(string blockName, string units)
        {
            return InvokeWCF(ch => ch.SetBlockUnits(blockName, units), Result);
        }

        public StringResult GetBlockDocumentationStyle(string blockName)
        {
            return InvokeWCF(ch => ch.GetBlockDocumentationStyle(blockName), StringResult);
        }

        public Result SetBlockDocumentationStyle(string blockName, string style)
        {
            return InvokeWCF(ch => ch.SetBlockDocumentationStyle(blockName, style), Result);
        }

        public BooleanResult IsBlockDescriptionShown(string blockName)
        {
            // The Is...Shown queries and Show... setters work in pairs; each setter takes the
            // desired visibility as a bool.
            return InvokeWCF(ch => ch.IsBlockDescriptionShown(blockName), BooleanResult);
        }

        public Result ShowBlockDescription(string blockName, bool show)
        {
            return InvokeWCF(ch => ch.ShowBlockDescription(blockName, show), Result);
        }

        public BooleanResult IsBlockGroupShown(string blockName)
        {
            return InvokeWCF(ch => ch.IsBlockGroupShown(blockName), BooleanResult);
        }

        public Result ShowBlockGroup(string blockName, bool show)
        {
            return InvokeWCF(ch => ch.ShowBlockGroup(blockName, show), Result);
        }

        public BooleanResult IsBlockUsageShown(string blockName)
        {
            return InvokeWCF(ch => ch.IsBlockUsageShown(blockName), BooleanResult);
        }

        public Result ShowBlockUsage(string blockName, bool show)
        {
            return InvokeWCF(ch => ch.ShowBlockUsage(blockName, show), Result);
        }

        public BooleanResult IsBlockUnitsShown(string blockName)
        {
            return InvokeWCF(ch => ch.IsBlockUnitsShown(blockName), BooleanResult);
        }

        public Result ShowBlockUnits(string blockName, bool show)
        {
            return InvokeWCF(ch => ch.ShowBlockUnits(blockName, show), Result);
        }

        public BooleanResult GetSuppressInputEncapsulationWarnings(string blockName)
        {
            return InvokeWCF(ch => ch.GetSuppressInputEncapsulationWarnings(blockName), BooleanResult);
        }

        public Result SetSuppressInputEncapsulationWarnings(string blockName, bool value)
        {
            return InvokeWCF(ch => ch.SetSuppressInputEncapsulationWarnings(blockName, value), Result);
        }

        public BooleanResult GetSuppressOutputEncapsulationWarnings(string blockName)
        {
            return InvokeWCF(ch => ch.GetSuppressOutputEncapsulationWarnings(blockName), BooleanResult);
        }

        public Result SetSuppressOutputEncapsulationWarnings(string blockName, bool value)
        {
            return InvokeWCF(ch => ch.SetSuppressOutputEncapsulationWarnings(blockName, value), Result);
        }

        public BooleanResult IsSpecialShape(string blockName)
        {
            return InvokeWCF(ch => ch.IsSpecialShape(blockName), BooleanResult);
        }

        public Result SetSpecialShape(string blockName, bool special)
        {
            return InvokeWCF(ch => ch.SetSpecialShape(blockName, special), Result);
        }

        public BooleanResult SupportsMinimumWidth(string blockName)
        {
            return InvokeWCF(ch => ch.SupportsMinimumWidth(blockName), BooleanResult);
        }

        public IntegerResult GetMinimumWidth(string blockName)
        {
            // Minimum width and current width are separate IntegerResult calls;
            // SupportsMinimumWidth above is a separate query.
            return InvokeWCF(ch => ch.GetMinimumWidth(blockName), IntegerResult);
        }

        public IntegerResult GetWidth(string blockName)
        {
            return InvokeWCF(ch => ch.GetWidth(blockName), IntegerResult);
        }

        public Result SetMinimumWidth(string blockName, int value)
        {
            return InvokeWCF(ch => ch.SetMinimumWidth(blockName, value), Result);
        }

        public Result CreateBlock(string blockType, string blockName, string moduleName, int sheetNumber, int x,
            int y)
        {
            // The six arguments are sent as given; x and y are ints here, while GotoLocation takes
            // floats.
            return InvokeWCF(ch => ch.CreateBlock(blockType, blockName, moduleName, sheetNumber, x, y), Result);
        }

        public Result RenameBlock(string blockName, string newBlockName)
        {
            return InvokeWCF(ch => ch.RenameBlock(blockName, newBlockName), Result);
        }

        public Result DeleteBlock(string blockName)
        {
            return InvokeWCF(ch => ch.DeleteBlock(blockName), Result);
        }

        public Result ConvertBlock(string blockName, string newBlockType, string conversionMappingFileName)
        {
            // The conversion mapping file name is passed as given; no file check happens on this
            // side.
            return InvokeWCF(ch => ch.ConvertBlock(blockName, newBlockType, conversionMappingFileName), Result);
        }

        public Result OLCUnlockBlock(string blockName)
        {
            return InvokeWCF(ch => ch.OLCUnlockBlock(blockName), Result);
        }

        public Result SetOLCMode(bool on)
        {
            return InvokeWCF(ch => ch.SetOLCMode(on), Result);
        }

        public IntegerResult GetMinRepeats(string blockType, string repeatGroupName)
        {
            // The repeat limits are looked up by block type, while GetNumRepeats and the insert
            // and delete calls take a block name.
            return InvokeWCF(ch => ch.GetMinRepeats(blockType, repeatGroupName), IntegerResult);
        }

        public IntegerResult GetMaxRepeats(string blockType, string repeatGroupName)
        {
            return InvokeWCF(ch => ch.GetMaxRepeats(blockType, repeatGroupName), IntegerResult);
        }

        public IntegerResult GetNumRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber)
        {
            return InvokeWCF(ch => ch.GetNumRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber),
                IntegerResult);
        }

        public Result InsertRepeats(string blockName, string repeatGroupName,
            int repeatGroupRepeatNumber, int insertRepeatNumber, int insertCount, bool forceHidden)
        {
            // The six arguments go in the order shown, including forceHidden; no count or position
            // check happens on this side.
            return InvokeWCF(
                ch => ch.InsertRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber, insertRepeatNumber,
                    insertCount, forceHidden), Result);
        }

        public Result DeleteRepeats(string blockName, string repeatGroupName, int repeatGroupRepeatNumber,
            int deleteRepeatNumber, int deleteCount)
        {
            return InvokeWCF(
                ch => ch.DeleteRepeats(blockName, repeatGroupName, repeatGroupRepeatNumber, deleteRepeatNumber,
                    deleteCount), Result);
        }

        public BooleanResult IsFieldShown(string fullFieldName)
        {
            return InvokeWCF(ch => ch.IsFieldShown(fullFieldName), BooleanResult);
        }

        public Result ShowField(string fullFieldName, bool show)
        {
            return InvokeWCF(ch => ch.ShowField(fullFieldName, show), Result);
        }

        public InputValueResult GetInputValue(string fullInputFieldName)
        {
            // Returns an InputValueResult, while SetInputValue takes the new value as a plain
            // string.
            return InvokeWCF(ch => ch.GetInputValue(fullInputFieldName), InputValueResult);
        }

        public Result SetInputValue(string fullInputFieldName, string value)
        {
            return InvokeWCF(ch => ch.SetInputValue(fullInputFieldName, value), Result);
        }

        public BooleanResult HasInvertBubble(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.HasInvertBubble(fullInputFieldName), BooleanResult);
        }

        public Result SetInvertBubble(string fullInputFieldName, bool set)
        {
            return InvokeWCF(ch => ch.SetInvertBubble(fullInputFieldName, set), Result);
        }

        public Result CreateLink(string fullOutputFieldName, string fullInputFieldName)
        {
            // Takes the output field first and the input field second, both as full field names.
            return InvokeWCF(ch => ch.CreateLink(fullOutputFieldName, fullInputFieldName), Result);
        }

        public BooleanResult IsConnectedByLink(string fullFieldName)
        {
            return InvokeWCF(ch => ch.IsConnectedByLink(fullFieldName), BooleanResult);
        }

        public Result ChangeLinkIntoReference(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.ChangeLinkIntoReference(fullInputFieldName), Result);
        }

        public BooleanResult CanBeChangedIntoLink(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.CanBeChangedIntoLink(fullInputFieldName), BooleanResult);
        }

        public Result ChangeReferenceIntoLink(string fullInputFieldName)
        {
            return InvokeWCF(ch => ch.ChangeReferenceIntoLink(fullInputFieldName), Result);
        }

        public IntegerResult UndoCount()
        {
            // The undo and redo counts come back as IntegerResult. Undo and Redo each take a
            // single step per call.
            return InvokeWCF(ch => ch.UndoCount(), IntegerResult);
        }

        public Result Undo()
        {
            return InvokeWCF(ch => ch.Undo(), Result);
        }

        public IntegerResult RedoCount()
        {
            return InvokeWCF(ch => ch.RedoCount(), IntegerResult);
        }

        public Result Redo()
        {
            return InvokeWCF(ch => ch.Redo(), Result);
        }

        public Result SetProductPath(string path)
        {
            // The path setters send their string unchanged; nothing is normalized or checked here.
            return InvokeWCF(ch => ch.SetProductPath(path), Result);
        }

        public Result SetSharedProductPath(string path)
        {
            return InvokeWCF(ch => ch.SetSharedProductPath(path), Result);
        }

        public Result SetTemplatePath(string path)
        {
            return InvokeWCF(ch => ch.SetTemplatePath(path), Result);
        }

        //Template level:
        public StringArrayResult GetSupportedBlockTypes()
        {
            // The template-level calls below describe block types rather than block instances, so
            // they take a blockType name.
            return InvokeWCF(ch => ch.GetSupportedBlockTypes(), StringArrayResult);
        }

        public StringArrayResult GetRestrictedBlockTypes()
        {
            return InvokeWCF(ch => ch.GetRestrictedBlockTypes(), StringArrayResult);
        }

        public StringResult GetBlockDef_MinCountLimit(string blockType)
        {
            // The count limits come back as strings in a StringResult, not as integers.
            return InvokeWCF(ch => ch.GetBlockDef_MinCountLimit(blockType), StringResult);
        }

        public StringResult GetBlockDef_MaxCountLimit(string blockType)
        {
            return InvokeWCF(ch => ch.GetBlockDef_MaxCountLimit(blockType), StringResult);
        }

        public StringArrayResult GetBlockDef_InputFields(string blockType)
        {
            return InvokeWCF(ch => ch.GetBlockDef_InputFields(blockType), StringArrayResult);
        }

        public StringArrayResult GetBlockDef_OutputFields(string blockType)
        {
            return InvokeWCF(ch => ch.GetBlockDef_OutputFields(blockType), StringArrayResult);
        }

        public StringArrayResult GetBlockDef_RepeatGroups(string blockType)
        {
            return InvokeWCF(ch => ch.GetBlockDef_RepeatGroups(blockType), StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_InputFields(string blockType, string repeatGroupName)
        {
            // Repeat group definitions are looked up by block type plus repeat group name. Nested
            // groups are listed by their own call.
            return InvokeWCF(ch => ch.GetRepeatGroupDef_InputFields(blockType, repeatGroupName), StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_OutputFields(string blockType, string repeatGroupName)
        {
            return InvokeWCF(ch => ch.GetRepeatGroupDef_OutputFields(blockType, repeatGroupName), StringArrayResult);
        }

        public StringArrayResult GetRepeatGroupDef_NestedRepeatGroups(string blockType, string repeatGroupName)
        {
            return InvokeWCF(ch => ch.GetRepeatGroupDef_NestedRepeatGroups(blockType, repeatGroupName), StringArrayResult);
        }

        public StringArrayResult GetBlockDef_RategroupList(string blockType)
        {
            return InvokeWCF(ch => ch.GetBlockDef_RategroupList(blockType), StringArrayResult);
        }

        public StringResult GetInputFieldDef_LowValueLimit(string blockType, string fieldDefName)
        {
            return InvokeWCF(ch => ch.GetInputFieldDef_LowValueLimit(blockType, fieldDefName), StringResult);
        }

        public StringResult GetInputFieldDef_HighValueLimit(string blockType, string fieldDefName)
        {
            return InvokeWCF(ch => ch.GetInputFieldDef_HighValueLimit(blockType, fieldDefName), StringResult);
        }

        public StringResult GetInputFieldDef_DefaultValue(string blockType, string fieldDefName)
        {
            return InvokeWCF(ch => ch.GetInputFieldDef_DefaultValue(blockType, fieldDefName), StringResult);
        }

        public StringArrayResult GetInputFieldDef_AllowedValues(string blockType, string fieldDefName)
        {
            // Allowed values come back as a string array. As with every wrapper, on failure only
            // Result is set.
            return InvokeWCF(ch => ch.GetInputFieldDef_AllowedValues(blockType, fieldDefName), StringArrayResult);
        }
    }
}
