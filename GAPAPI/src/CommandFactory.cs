/*
 * Turns a JSON command message into a typed command object. The constructor fills a table from
 * CommandBase.CommandId values to concrete classes, first by looking for a GAPAPI class named
 * exactly like each id and then by registering closed generic types for ids that share a generic
 * shape. CreateCommand reads the CommandIdentifier property, parses it to an id, takes the type
 * from that table and hands the whole JSON string to Json.NET through a reflected generic call.
 * The class the message becomes is decided by the table alone. The table is built once per
 * instance and only read afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GAPAPI
{
    /// <summary>
    /// Each instance builds its own copy of the table in its constructor, so creating a factory per
    /// message repeats the full reflection scan over the enum every time.
    /// </summary>
    class CommandFactory
    {
        /// <summary>
        /// Maps each command id to the type its JSON is deserialized into. An id left without an
        /// entry cannot be created: the lookup in CreateCommand throws KeyNotFoundException for it.
        /// Several ids share one type, for example Close, ShowGAP and Ping all map to
        /// ExecuteCommand&lt;Result&gt;, so the type alone does not identify the command.
        /// </summary>
        IDictionary<CommandBase.CommandId, Type> _commandTypeMap = new Dictionary<CommandBase.CommandId, Type>();

        public CommandFactory()
        {
            // Building the table here means every CreateCommand call on this instance sees the
            // finished table; nothing adds entries later.
            BuildCommandMap();
        }

        /// <summary>
        /// Fills the table in two passes. The order matters only for conflicts: the first pass
        /// writes through the indexer, which tolerates a key being set again, while the second pass
        /// uses Add, which throws ArgumentException if the key is already present. So an id must
        /// not have both a same-named GAPAPI class and an explicit entry below, or the constructor
        /// throws and no factory is created.
        /// </summary>
        private void BuildCommandMap()
        {
            // Every id is tried here, including the ones registered explicitly below; for those
            // the lookup must come back null, or the matching Add later throws.
            foreach (CommandBase.CommandId commandId in Enum.GetValues(typeof(CommandBase.CommandId)))
            {
                // Formatting an enum value with {0} gives its name, so CommandId.Compile yields
                // "GAPAPI.Compile", which resolves to the Compile class. Type.GetType with a
                // namespace-qualified but not assembly-qualified name searches only the calling
                // assembly and the core library. Generic classes cannot match this way because
                // their runtime names carry an arity suffix such as ExecuteCommand`1, so ids that
                // use them need the explicit entries below.
                Type commandType = Type.GetType(string.Format("GAPAPI.{0}", commandId));
                // A null result just leaves the id out of this pass; it becomes an error only in
                // CreateCommand, and only if no explicit entry covers the id either.
                if (commandType != null)
                {
                    // The indexer overwrites instead of throwing, so this pass never fails on a
                    // repeated key.
                    _commandTypeMap[commandId] = commandType;
                }
            }
            // From here each id is bound to a fixed type. Across the list, Get* and Execute*
            // classes are closed over a *Result class such as StringResult or BooleanResult, while
            // Set* classes are closed over a plain value type: string, bool, int, string[] or
            // int[]. Each Add must use an id not already in the table.
            _commandTypeMap.Add(CommandBase.CommandId.Close, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.ShowGAP, typeof(ExecuteCommand<Result>));
            // Query-like ids are split between shapes: GetGAPVersion uses
            // GetProjectData<StringResult>, while IsLoadingProject and GetAlias use ExecuteCommand
            // closed over BooleanResult and StringResult, so similar-looking queries are
            // deserialized into different classes.
            _commandTypeMap.Add(CommandBase.CommandId.GetGAPVersion, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectFileName, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsLoadingProject, typeof(ExecuteCommand<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.Ping, typeof(ExecuteCommand<Result>));
            // EnableAPILog is paired with SetProjectData<string> while DisableAPILog uses
            // ExecuteCommand<Result>, so the two halves of this pair deserialize into different
            // classes.
            _commandTypeMap.Add(CommandBase.CommandId.EnableAPILog, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.DisableAPILog, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.EnableUserEditing, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.DisableUserEditing, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.SetAlwaysOnTop, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.ResetAlwaysOnTop, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.SetAlias, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetAlias, typeof(ExecuteCommand<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.CloseDialogs, typeof(ExecuteCommand<Result>));
            // Project-level reads use GetProjectData closed over a result type that varies per id:
            // ProjectPropertiesResult here, StringArrayResult for the change log and
            // PublicationsResult for publications.
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectProperties, typeof(GetProjectData<ProjectPropertiesResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectChangeLog, typeof(GetProjectData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectPublications, typeof(GetProjectData<PublicationsResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsProjectPublished, typeof(GetProjectData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.HasProjectBeenPublished, typeof(GetProjectData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.UnPublishProject, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.GetCoderExecutablePath, typeof(ExecuteCommand<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetNetsimCoderExecutablePath, typeof(ExecuteCommand<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetCdrFileSpec, typeof(ExecuteCommand<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetCdrFileSpec, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetCdrFilePath, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetTemplateProperties, typeof(GetProjectData<TemplatePropertiesResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleNames, typeof(GetProjectData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleGroupPaths, typeof(GetProjectData<StringArrayResult>));
            // SetModuleGroupPaths is one of only two setters closed over an array type, string[]
            // here; SetSheetNumbers below uses int[].
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleGroupPaths, typeof(SetProjectData<string[]>));
            // DissolveModuleGroupContaining goes to ExecuteModuleCommand<Result>, the same class
            // as DeleteModule, LockModule and the UnPublish module ids, not to the group-path
            // getter and setter shapes next to it.
            _commandTypeMap.Add(CommandBase.CommandId.DissolveModuleGroupContaining, typeof(ExecuteModuleCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.GetExternalMode, typeof(ExecuteCommand<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetExternalMode, typeof(SetProjectData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectCoverSheetSize, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectCoverSheetSize, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectTitle, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectTitle, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectCompanyName, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectCompanyName, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectCompanyInfo, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectCompanyInfo, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectProjectNumber, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectProjectNumber, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectItemNumber, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectItemNumber, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectCodeIdentNo, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectCodeIdentNo, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectComments, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectComments, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetProjectCoverSheetNotice, typeof(GetProjectData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetProjectCoverSheetNotice, typeof(SetProjectData<string>));
            // AppendNewModule is paired with GetModuleData<StringResult>, the same type as module
            // string reads such as GetModuleTitle, so sharing a type here says nothing about what
            // the command does.
            _commandTypeMap.Add(CommandBase.CommandId.AppendNewModule, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.DeleteModule, typeof(ExecuteModuleCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModulePassword, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.LockModule, typeof(ExecuteModuleCommand<Result>));
            // UnlockModule maps to SetModuleData<string>, the same type as SetModulePassword,
            // while LockModule above uses ExecuteModuleCommand<Result>.
            _commandTypeMap.Add(CommandBase.CommandId.UnlockModule, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.SetDisallowBuildWhenLocked, typeof(SetModuleData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetDisallowBuildWhenLocked, typeof(GetModuleData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleSheetsAllowViewWhenLocked, typeof(SetModuleData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetDefaultModuleExportSpec, typeof(GetModuleData<ModuleExportSpecResult>));
            // PerformCompletenessCheck and BuildOlcCdrFile are closed over CompletenessResult, the
            // same type argument as the Compile class's base CommandBase<CompletenessResult>.
            _commandTypeMap.Add(CommandBase.CommandId.PerformCompletenessCheck, typeof(ExecuteCommand<CompletenessResult>));
            _commandTypeMap.Add(CommandBase.CommandId.BuildOlcCdrFile, typeof(ExecuteCommand<CompletenessResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsMonitoring, typeof(ExecuteCommand<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.StartMonitoring, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.StopMonitoring, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModulePublications, typeof(GetModuleData<PublicationsResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsModulePublished, typeof(GetModuleData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.HasModuleBeenPublished, typeof(GetModuleData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.UnPublishModule, typeof(ExecuteModuleCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleChangeLog, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleInputReferences, typeof(GetModuleData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleOutputReferences, typeof(GetModuleData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleDefaultedReferenceInputpoints, typeof(GetModuleData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleProperties, typeof(GetModuleData<ModulePropertiesResult>));
            // GetNumSheets is closed over IntegerResult, as are the other integer reads in this
            // list: GetNumReferencingInputFields, GetMinimumWidth, GetWidth, UndoCount and
            // RedoCount.
            _commandTypeMap.Add(CommandBase.CommandId.GetNumSheets, typeof(GetModuleData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleCoverSheetSize, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleCoverSheetSize, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleTitle, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleTitle, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleCompanyName, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleCompanyName, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleCompanyInfo, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleCompanyInfo, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleProjectNumber, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleProjectNumber, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleItemNumber, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleItemNumber, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleCodeIdentNo, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleCodeIdentNo, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleComments, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleComments, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleCoverSheetNotice, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleCoverSheetNotice, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleSheetNotice, typeof(GetModuleData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetModuleSheetNotice, typeof(SetModuleData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetNumbers, typeof(SetModuleData<int[]>));
            // Sheet-scoped ids start here and use GetSheetData and SetSheetData in the same
            // Get/Set pairing as the project and module sections.
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetProperties, typeof(GetSheetData<SheetPropertiesResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetChangeLog, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetCategory, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetCategory, typeof(SetSheetData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetDescription, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetDescription, typeof(SetSheetData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetLongDescription, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetLongDescription, typeof(SetSheetData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetComments, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetComments, typeof(SetSheetData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetSize, typeof(GetSheetData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetSize, typeof(SetSheetData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSheetAllowViewWhenLocked, typeof(GetSheetData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSheetAllowViewWhenLocked, typeof(SetSheetData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleParameterizationPublications, typeof(GetModuleData<PublicationsResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsModuleParameterizationPublished, typeof(GetModuleData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.HasModuleParameterizationBeenPublished, typeof(GetModuleData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.UnPublishModuleParameterization, typeof(ExecuteModuleCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.GetModuleParameterizationChangeLog, typeof(GetModuleData<StringResult>));
            // Block-name lists exist at three scopes, each bound to that scope's getter: project,
            // module and sheet.
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockNames, typeof(GetProjectData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockNamesForModule, typeof(GetModuleData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockNamesForSheet, typeof(GetSheetData<StringArrayResult>));
            // Block-scoped reads use GetBlockData. ErrorResult, BoundsResult and
            // BlockPropertiesResult appear only with block or field classes.
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockInputFields, typeof(GetBlockData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockOutputFields, typeof(GetBlockData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockProperties, typeof(GetBlockData<BlockPropertiesResult>));
            // Field-scoped reads use GetFieldData. GetBlockName on the next line is also
            // deserialized as GetFieldData<StringResult>, not as a GetBlockData type.
            _commandTypeMap.Add(CommandBase.CommandId.GetFieldProperties, typeof(GetFieldData<FieldPropertiesResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockName, typeof(GetFieldData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockInputValues, typeof(GetBlockData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockErrors, typeof(GetBlockData<ErrorResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetFieldErrors, typeof(GetFieldData<ErrorResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsInputField, typeof(GetFieldData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsReferencingField, typeof(GetFieldData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetReferencedFieldName, typeof(GetFieldData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetNumReferencingInputFields, typeof(GetFieldData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetReferencingInputFieldNames, typeof(GetFieldData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockInputReferences, typeof(GetBlockData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockOutputReferences, typeof(GetBlockData<StringArrayResult>));
            // GetUnresolvedInputs sits among the block ids but maps to the project-level
            // GetProjectData<StringArrayResult>.
            _commandTypeMap.Add(CommandBase.CommandId.GetUnresolvedInputs, typeof(GetProjectData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetRategroup, typeof(GetBlockData<StringResult>));
            // Block setters use SetBlockData closed over string for text values and bool for
            // flags; SetMinimumWidth further down is the only one closed over int.
            _commandTypeMap.Add(CommandBase.CommandId.SetRategroup, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetDisallowConstant, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetDisallowConstant, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetDisallowTunable, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetDisallowTunable, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetDisallowReference, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetDisallowReference, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetLiteralValues, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetLiteralValues, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetLowUserLimit, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetLowUserLimit, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetHighUserLimit, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetHighUserLimit, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetUserDefaultValue, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetUserDefaultValue, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetExpectedReferenceValue, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetExpectedReferenceValue, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetInputParameterizationDisabled, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetInputParameterizationDisabled, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockBounds, typeof(GetBlockData<BoundsResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockType, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetUniqueBlockType, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsUserBlock, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.IsCUserBlock, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDescription, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetBlockDescription, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockGroup, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetBlockGroup, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockUsage, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetBlockUsage, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockUnits, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetBlockUnits, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDocumentationStyle, typeof(GetBlockData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetBlockDocumentationStyle, typeof(SetBlockData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.IsBlockDescriptionShown, typeof(GetBlockData<BooleanResult>));
            // Each Show* id here pairs with an Is*Shown reader just above it and maps to
            // SetBlockData<bool>.
            _commandTypeMap.Add(CommandBase.CommandId.ShowBlockDescription, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.IsBlockGroupShown, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.ShowBlockGroup, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.IsBlockUsageShown, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.ShowBlockUsage, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.IsBlockUnitsShown, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.ShowBlockUnits, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSuppressInputEncapsulationWarnings, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSuppressInputEncapsulationWarnings, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSuppressOutputEncapsulationWarnings, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSuppressOutputEncapsulationWarnings, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.IsSpecialShape, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSpecialShape, typeof(SetBlockData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.SupportsMinimumWidth, typeof(GetBlockData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetMinimumWidth, typeof(GetBlockData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetMinimumWidth, typeof(SetBlockData<int>));
            _commandTypeMap.Add(CommandBase.CommandId.GetWidth, typeof(GetBlockData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.RenameBlock, typeof(SetBlockData<string>));
            // SetOLCMode is listed among block entries but maps to the project-level
            // SetProjectData<bool>.
            _commandTypeMap.Add(CommandBase.CommandId.SetOLCMode, typeof(SetProjectData<bool>));
            // GetMinMaxRepeats is the only non-generic class in the explicit entries, and both
            // GetMinRepeats and GetMaxRepeats map to it, so JSON for either id becomes the same
            // class.
            _commandTypeMap.Add(CommandBase.CommandId.GetMinRepeats, typeof(GetMinMaxRepeats));
            _commandTypeMap.Add(CommandBase.CommandId.GetMaxRepeats, typeof(GetMinMaxRepeats));
            _commandTypeMap.Add(CommandBase.CommandId.IsFieldShown, typeof(GetFieldData<BooleanResult>));
            // Field setters use SetFieldData: ShowField and SetInvertBubble are closed over bool,
            // SetInputValue over string.
            _commandTypeMap.Add(CommandBase.CommandId.ShowField, typeof(SetFieldData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.SetInputValue, typeof(SetFieldData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.HasInvertBubble, typeof(GetFieldData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.SetInvertBubble, typeof(SetFieldData<bool>));
            _commandTypeMap.Add(CommandBase.CommandId.IsConnectedByLink, typeof(GetFieldData<BooleanResult>));
            // ChangeLinkIntoReference and ChangeReferenceIntoLink use ExecuteFieldCommand<Result>,
            // the field-scoped counterpart of ExecuteModuleCommand<Result>.
            _commandTypeMap.Add(CommandBase.CommandId.ChangeLinkIntoReference, typeof(ExecuteFieldCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.CanBeChangedIntoLink, typeof(GetFieldData<BooleanResult>));
            _commandTypeMap.Add(CommandBase.CommandId.ChangeReferenceIntoLink, typeof(ExecuteFieldCommand<Result>));
            // UndoCount and RedoCount are project reads closed over IntegerResult, while Undo and
            // Redo themselves map to ExecuteCommand<Result>.
            _commandTypeMap.Add(CommandBase.CommandId.UndoCount, typeof(GetProjectData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.Undo, typeof(ExecuteCommand<Result>));
            _commandTypeMap.Add(CommandBase.CommandId.RedoCount, typeof(GetProjectData<IntegerResult>));
            _commandTypeMap.Add(CommandBase.CommandId.Redo, typeof(ExecuteCommand<Result>));
            // The three path setters all map to SetProjectData<string>.
            _commandTypeMap.Add(CommandBase.CommandId.SetProductPath, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.SetSharedProductPath, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.SetTemplatePath, typeof(SetProjectData<string>));
            _commandTypeMap.Add(CommandBase.CommandId.GetSupportedBlockTypes, typeof(GetProjectData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetRestrictedBlockTypes, typeof(GetProjectData<StringArrayResult>));
            // Ids containing BlockDef_, RepeatGroupDef_ and InputFieldDef_ use three separate
            // classes: GetBlockTypeData, GetBlockTypeRepeatsData and GetBlockTypeFieldData. The
            // count limits here are closed over StringResult, not IntegerResult.
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_MinCountLimit, typeof(GetBlockTypeData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_MaxCountLimit, typeof(GetBlockTypeData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_InputFields, typeof(GetBlockTypeData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_OutputFields, typeof(GetBlockTypeData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_RepeatGroups, typeof(GetBlockTypeData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetRepeatGroupDef_InputFields, typeof(GetBlockTypeRepeatsData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetRepeatGroupDef_OutputFields, typeof(GetBlockTypeRepeatsData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetRepeatGroupDef_NestedRepeatGroups, typeof(GetBlockTypeRepeatsData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetBlockDef_RategroupList, typeof(GetBlockTypeData<StringArrayResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetInputFieldDef_LowValueLimit, typeof(GetBlockTypeFieldData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetInputFieldDef_HighValueLimit, typeof(GetBlockTypeFieldData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetInputFieldDef_DefaultValue, typeof(GetBlockTypeFieldData<StringResult>));
            _commandTypeMap.Add(CommandBase.CommandId.GetInputFieldDef_AllowedValues, typeof(GetBlockTypeFieldData<StringArrayResult>));
            // RenameModuleGroupContaining is registered after the block-type entries rather than
            // with the module ids; position in this list has no effect, only key uniqueness
            // matters.
            _commandTypeMap.Add(CommandBase.CommandId.RenameModuleGroupContaining, typeof(SetModuleData<string>));
            // GetInputValue is the only id closed over InputValueResult; its counterpart
            // SetInputValue uses SetFieldData<string>.
            _commandTypeMap.Add(CommandBase.CommandId.GetInputValue, typeof(GetFieldData<InputValueResult>));
        }

        /// <summary>
        /// Example: for {"CommandIdentifier":"SetProjectTitle", ...} the name parses to
        /// CommandId.SetProjectTitle, the table gives SetProjectData&lt;string&gt;, and the full
        /// string is deserialized into that class. The JSON is parsed twice, once here into a
        /// JObject only to read the id and again by Json.NET into the target type, so all other
        /// properties are read only in the second pass.
        /// </summary>
        public CommandBase CreateCommand(string json)
        {
            // JObject.Parse throws JsonReaderException for malformed JSON and also when the
            // top-level value is not an object, such as an array.
            JObject o = JObject.Parse(json);
            // The identifier must come as a property named exactly CommandIdentifier; the JObject
            // indexer matches property names case-sensitively.
            var commandId = o["CommandIdentifier"].Value<string>();
            // Enum.Parse without the ignoreCase flag is case-sensitive, so "ping" fails where
            // "Ping" succeeds, and an unknown name throws ArgumentException. A numeric string such
            // as "3" is also accepted and becomes that value even if no member has it, in which
            // case the table lookup below throws KeyNotFoundException.
            CommandBase.CommandId commandType = (CommandBase.CommandId)Enum.Parse(typeof(CommandBase.CommandId), commandId);

            // The indexer throws KeyNotFoundException for ids that got no type in BuildCommandMap.
            // The cast requires every registered type to be a CommandBase; one that is not would
            // throw InvalidCastException here, not when the table is built.
            return (CommandBase)CallGenericMethod(_commandTypeMap[commandType], json);
        }

        /// <summary>
        /// Reached only through reflection in CallGenericMethod, which finds it by its literal name
        /// and the NonPublic | Static flags; renaming it, or making it public or an instance
        /// method, makes GetMethod return null and every CreateCommand call fail with
        /// NullReferenceException. Json.NET's default settings apply, so constructor choice and
        /// property binding follow the target class's own attributes such as JsonConstructor.
        /// </summary>
        static T DeserializeCommand<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// Closes DeserializeCommand over a type known only at run time and calls it. The method
        /// lookup runs on every call; nothing is cached. Because the call goes through
        /// MethodInfo.Invoke, any exception Json.NET throws arrives wrapped in a
        /// TargetInvocationException whose InnerException holds the original error. The target is
        /// null since the method is static.
        /// </summary>
        public object CallGenericMethod(Type type, string input)
        {
            // Retrieve the method you are looking for
            MethodInfo method = typeof(CommandFactory).GetMethod("DeserializeCommand", BindingFlags.NonPublic | BindingFlags.Static);
            // The generic type of the class will be supplied to the method call
            MethodInfo generic = method.MakeGenericMethod(type);
            // Call the method
            return generic.Invoke(null, new object[] { input });
        }
    }
}
