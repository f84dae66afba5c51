using System.Collections.Generic;

namespace GAPAPI
{
    /// <summary>The result of a command that returns no value.</summary>
    public class Result
    {
        public ResultCode ResultCode { get; set; }

        /// <summary>What went wrong, when ResultCode is not Success.</summary>
        public string Details { get; set; }
    }

    /// <summary>
    /// The result of a command that returns a value. Value is meaningful only when
    /// Result.ResultCode is Success.
    /// </summary>
    public abstract class ValueResult<T>
    {
        public Result Result { get; set; }
        public T Value { get; set; }
    }

    public class StringResult : ValueResult<string> { }
    public class BooleanResult : ValueResult<bool> { }
    public class IntegerResult : ValueResult<int> { }
    public class StringArrayResult : ValueResult<string[]> { }
    /// <summary>One Result per module.</summary>
    public class ResultArrayResult : ValueResult<Result[]> { }
    public class BoundsResult : ValueResult<Bounds> { }
    /// <summary>The incompleteness errors found; empty when the check passed.</summary>
    public class CompletenessResult : ValueResult<string[]> { }
    /// <summary>What was not recognised while the project was loaded.</summary>
    public class ProjectLoadResult : ValueResult<string[]> { }
    /// <summary>The tunables that could not be imported.</summary>
    public class ImportTunablesResult : ValueResult<string[]> { }
    /// <summary>The items that could not be imported.</summary>
    public class DatabaseImportResult : ValueResult<string[]> { }
    /// <summary>Each publication as the values of one line of the export file.</summary>
    public class PublicationsResult : ValueResult<string[][]> { }
    /// <summary>The properties of one scope by name.</summary>
    public class TemplatePropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class ProjectPropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class ModulePropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class SheetPropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class BlockPropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class FieldPropertiesResult : ValueResult<Dictionary<string, string>> { }
    public class InputValueResult : ValueResult<string> { }
    public class ModuleExportSpecResult : ValueResult<ModuleExportSpec> { }
    public class ErrorResult : ValueResult<string[]> { }
}
