/*
 * Defines the command objects exchanged as single JSON lines over a stream, plus a generic
 * subclass that carries a typed result. A command is built with its fixed CommandId and an
 * optional callback, then Send serializes the whole instance and writes it as one line. When the
 * reply command arrives, it is handed to ProcessResponse of the command that was sent. The generic
 * override copies the reply's Result into the sent command, and then the base raises Finished with
 * the sent instance. This order means callback handlers always see the filled-in Result.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GAPAPI
{
    /// <summary>Serialized into a JSON Object to send to the GAP Process if this API and that process are talking via the
    /// NamedPipes API.</summary>
    public abstract class CommandBase
    {
        // CommandId cannot be changed. Order is critical.
        public enum CommandId
        {
            /// <summary>
            /// Numeric values follow position from here on: UnsuccessfulCommand is -1, Initialize
            /// is 0, ShowGAP is 1, and so on. Inserting or removing a member shifts the value of
            /// every member after it. _commandId and CommandIdentifier are written with
            /// StringEnumConverter, so the JSON text carries the member name. Renaming a member
            /// therefore changes what is sent.
            /// </summary>
            UnsuccessfulCommand = -1,
            Initialize,
            ShowGAP,
            IsLoadingProject,
            Ping,
            EnableAPILog,
            DisableAPILog,
            EnableUserEditing,
            DisableUserEditing,
            EnablePrivilegedAPIFunctions,
            OLC_ReplaceWithArchivedRevision,
            SetAlwaysOnTop,
            ResetAlwaysOnTop,
            SetAlias,
            GetAlias,
            CloseDialogs,
            Close,
            GetGAPVersion,
            GetProjectProperties,
            GetProjectFileName,
            GetProjectChangeLog,
            GetProjectPublications,
            IsProjectPublished,
            HasProjectBeenPublished,
            PublishProject,
            UnPublishProject,
            GetCoderExecutablePath,
            GetNetsimCoderExecutablePath,
            GetCdrFileSpec,
            SetCdrFileSpec,
            GetCdrFilePath,
            GetTemplateProperties,
            GetAllTemplateBlockTypes,
            GetModuleNames,
            GetModuleGroupItemNames,
            GetModuleGroupPaths,
            SetModuleGroupPaths,
            CreateModuleGroup,
            CreateModuleGroupAt,
            RenameModuleGroup,
            RenameModuleGroupContaining,
            DissolveModuleGroup,
            DissolveModuleGroupContaining,
            OpenProject,
            CoerceConvertProject,
            SaveProject,
            SaveProjectAs,
            GetExternalMode,
            SetExternalMode,
            GetProjectCoverSheetSize,
            SetProjectCoverSheetSize,
            GetProjectTitle,
            SetProjectTitle,
            GetProjectCompanyName,
            SetProjectCompanyName,
            GetProjectCompanyInfo,
            SetProjectCompanyInfo,
            GetProjectProjectNumber,
            SetProjectProjectNumber,
            GetProjectItemNumber,
            SetProjectItemNumber,
            GetProjectCodeIdentNo,
            SetProjectCodeIdentNo,
            GetProjectComments,
            SetProjectComments,
            GetProjectCoverSheetNotice,
            SetProjectCoverSheetNotice,
            InsertNewModule,
            InsertNewModuleBefore,
            InsertNewModuleAfter,
            AppendNewModule,
            DeleteModule,
            MergeModule,
            SplitModule,
            TransferSheets,
            RenameModule,
            SetModulePassword,
            LockModule,
            UnlockModule,
            SetDisallowBuildWhenLocked,
            GetDisallowBuildWhenLocked,
            SetModuleSheetsAllowViewWhenLocked,
            ImportModule,
            UpdateModulesFromFolder,
            ExportModule,
            ExportAllModules,
            GetDefaultModuleExportSpec,
            ExportModuleBySpec,
            ExportModuleSheets,
            ExportModuleParameterization,
            ExportProject,
            ImportModuleParameterization,
            ExportToDB,
            ImportFromTblQueryInDB,
            ImportTunables,
            PerformCompletenessCheck,
            /// <summary>
            /// The id passed by the BuildCdrFile command, whose Result is a CompletenessResult.
            /// </summary>
            BuildCdrFile,
            BuildOlcCdrFile,
            Compile,
            GotoLocation,
            GotoBlock,
            GotoField,
            OpenBlockProperties,
            IsMonitoring,
            StartMonitoring_SOS,
            StartMonitoring_Servlink,
            StartMonitoring_ServlinkRedundant,
            StopMonitoring,
            GetModulePublications,
            IsModulePublished,
            HasModuleBeenPublished,
            PublishModule,
            UnPublishModule,
            GetModuleChangeLog,
            GetModuleInputReferences,
            GetModuleOutputReferences,
            GetModuleDefaultedReferenceInputpoints,
            GetModuleProperties,
            GetNumSheets,
            GetModuleCoverSheetSize,
            SetModuleCoverSheetSize,
            GetModuleTitle,
            SetModuleTitle,
            GetModuleCompanyName,
            SetModuleCompanyName,
            GetModuleCompanyInfo,
            SetModuleCompanyInfo,
            GetModuleProjectNumber,
            SetModuleProjectNumber,
            GetModuleItemNumber,
            SetModuleItemNumber,
            GetModuleCodeIdentNo,
            SetModuleCodeIdentNo,
            GetModuleComments,
            SetModuleComments,
            GetModuleCoverSheetNotice,
            SetModuleCoverSheetNotice,
            GetModuleSheetNotice,
            SetModuleSheetNotice,
            InsertSheet,
            DeleteSheet,
            DeleteSheetRange,
            SetSheetNumbers,
            MoveSheet,
            GetSheetProperties,
            GetSheetChangeLog,
            GetSheetCategory,
            SetSheetCategory,
            GetSheetDescription,
            SetSheetDescription,
            GetSheetLongDescription,
            SetSheetLongDescription,
            GetSheetComments,
            SetSheetComments,
            GetSheetSize,
            SetSheetSize,
            GetSheetAllowViewWhenLocked,
            SetSheetAllowViewWhenLocked,
            GetModuleParameterizationPublications,
            IsModuleParameterizationPublished,
            HasModuleParameterizationBeenPublished,
            PublishModuleParameterization,
            UnPublishModuleParameterization,
            GetModuleParameterizationChangeLog,
            GetBlockNames,
            GetBlockNamesForModule,
            GetBlockNamesForSheet,
            GetBlockInputFields,
            GetBlockOutputFields,
            GetBlockProperties,
            GetFieldProperties,
            GetBlockName,
            GetBlockInputValues,
            GetBlockErrors,
            GetFieldErrors,
            IsInputField,
            IsReferencingField,
            GetReferencedFieldName,
            GetNumReferencingInputFields,
            GetReferencingInputFieldNames,
            GetBlockInputReferences,
            GetBlockOutputReferences,
            GetUnresolvedInputs,
            GetRategroup,
            SetRategroup,
            GetDisallowConstant,
            SetDisallowConstant,
            GetDisallowTunable,
            SetDisallowTunable,
            GetDisallowReference,
            SetDisallowReference,
            GetLiteralValues,
            SetLiteralValues,
            GetLowUserLimit,
            SetLowUserLimit,
            GetHighUserLimit,
            SetHighUserLimit,
            GetUserDefaultValue,
            SetUserDefaultValue,
            GetExpectedReferenceValue,
            SetExpectedReferenceValue,
            GetInputParameterizationDisabled,
            SetInputParameterizationDisabled,
            GetBlockBounds,
            SetBlockLocation,
            GetBlockType,
            GetUniqueBlockType,
            IsUserBlock,
            IsCUserBlock,
            GetBlockDescription,
            SetBlockDescription,
            GetBlockGroup,
            SetBlockGroup,
            GetBlockUsage,
            SetBlockUsage,
            GetBlockUnits,
            SetBlockUnits,
            GetBlockDocumentationStyle,
            SetBlockDocumentationStyle,
            IsBlockDescriptionShown,
            ShowBlockDescription,
            IsBlockGroupShown,
            ShowBlockGroup,
            IsBlockUsageShown,
            ShowBlockUsage,
            IsBlockUnitsShown,
            ShowBlockUnits,
            GetSuppressInputEncapsulationWarnings,
            SetSuppressInputEncapsulationWarnings,
            GetSuppressOutputEncapsulationWarnings,
            SetSuppressOutputEncapsulationWarnings,
            IsSpecialShape,
            SetSpecialShape,
            SupportsMinimumWidth,
            GetMinimumWidth,
            SetMinimumWidth,
            GetWidth,
            CreateBlock,
            RenameBlock,
            DeleteBlock,
            ConvertBlock,
            OLCUnlockBlock,
            SetOLCMode,
            GetMinRepeats,
            GetMaxRepeats,
            GetNumRepeats,
            InsertRepeats,
            DeleteRepeats,
            IsFieldShown,
            ShowField,
            GetInputValue,
            SetInputValue,
            CreateLink,
            HasInvertBubble,
            SetInvertBubble,
            IsConnectedByLink,
            ChangeLinkIntoReference,
            CanBeChangedIntoLink,
            ChangeReferenceIntoLink,
            UndoCount,
            Undo,
            RedoCount,
            Redo,
            SetProductPath,
            SetSharedProductPath,
            SetTemplatePath,
            GetSupportedBlockTypes,
            GetRestrictedBlockTypes,
            GetBlockDef_MinCountLimit,
            GetBlockDef_MaxCountLimit,
            GetBlockDef_InputFields,
            GetBlockDef_OutputFields,
            GetBlockDef_RepeatGroups,
            GetRepeatGroupDef_InputFields,
            GetRepeatGroupDef_OutputFields,
            GetRepeatGroupDef_NestedRepeatGroups,
            GetBlockDef_RategroupList,
            GetInputFieldDef_LowValueLimit,
            GetInputFieldDef_HighValueLimit,
            GetInputFieldDef_DefaultValue,
            GetInputFieldDef_AllowedValues,
            /// <summary>
            /// Last member. A member appended after it takes the next value and leaves every
            /// earlier value unchanged, unlike one inserted in the middle.
            /// </summary>
            StartMonitoring
        }

        /// <summary>The command the API should send to GAP, or the API should send to the API client</summary>
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        private readonly CommandId _commandId;

        /// <summary>Delegate which will be invoked when the command has been processed.</summary>
        internal event System.Action<CommandBase> Finished;

        /// <param name="commandId">The command the API should send to GAP</param>
        internal CommandBase(CommandId commandId, System.Action<CommandBase> finished)
        {
            // The id is set only here, by each derived class's constructors. The parameterless
            // JSON constructors of BuildCdrFile and CoerceConvertProject pass their own id too, so
            // an instance created by deserialization still knows what it is.
            _commandId = commandId;
            // The [JsonConstructor] constructors pass null here. Combining a null delegate into
            // the event leaves it null, so SignalFinished later finds no handler and does nothing.
            Finished += finished;
        }

        ///<summary>The command string the API should send to GAP, or the API should send to the API client</summary>
        [JsonConverter(typeof(StringEnumConverter))] // For debug logs
        public CommandId CommandIdentifier
        {
            // Because this is a public getter, JsonConvert writes it along with the [JsonProperty]
            // field. The serialized object therefore holds the command name under both
            // "_commandId" and "CommandIdentifier". With no setter, the property is only read
            // during serialization.
            get { return _commandId; }
        }

        /// <summary>Sends this command as a single JSON line through the given writer.</summary>
        public void Send(StreamWriter writer)
        {
            // Serializing this uses the runtime type, so derived members such as Arguments,
            // FileName, TemplateFileName or Result are written as well. Formatting.None keeps the
            // object free of line breaks, so the newline written next can mark where one message
            // ends.
            string command = JsonConvert.SerializeObject(this, Formatting.None);
            // The line terminator added by WriteLine separates this command from the next one on
            // the same stream.
            writer.WriteLine(command);
            // Pushes the buffered text to the underlying stream now. Without this, a short command
            // could sit in the StreamWriter buffer while both sides wait.
            writer.Flush();
        }

        /// <summary>Modifies this command, to fill it with the results of processing the command.</summary>
        public virtual void ProcessResponse(CommandBase command)
        {  
            // The base version ignores the reply's contents. A command without a result is
            // complete once the reply arrives and only needs its callback raised.
            SignalFinished();
        }

        /// <summary>Invokes the Finished delegate, if one was specified</summary>
        private void SignalFinished()
        {
            // Guards the case where no callback was given, such as instances built through the
            // parameterless JSON constructors. Finished receives this, the sent command, not the
            // reply object.
            if (Finished != null)
                Finished(this);
        }

        public override string ToString()
        {
            // Gives the bare command name for logs, for example "BuildCdrFile" or
            // "UnsuccessfulCommand", without the other fields.
            return _commandId.ToString();
        }

        private delegate void StateDelegate(string inValue);
    }

    /// <summary>Base class for API commands which have a return value.</summary>
    public abstract class CommandBase<ResultType> : CommandBase
    {
        /// <param name="commandId">The command the API should send to GAP</param>
        internal CommandBase(CommandId commandId, System.Action<CommandBase> finished = null) : base(commandId, finished)
        {
        }

        /// <summary>The result of the command</summary>
        public virtual ResultType Result { get; set; }
        
        /// <summary>Copies the result of the given command to this command, then finishes processing of this command.</summary>
        public override void ProcessResponse(CommandBase command)
        {
            // The reply must be a CommandBase with the same ResultType, otherwise the cast throws
            // InvalidCastException before Finished is raised. For example, a CoerceConvertProject
            // reply must carry a ProjectLoadResult. Only Result is copied, and other fields of the
            // sent command keep their values.
            Result = ((CommandBase<ResultType>)command).Result;
            // Runs after Result is assigned, so a Finished handler reading Result sees the reply's
            // value rather than the default.
            base.ProcessResponse(command);
        }
    }
}
