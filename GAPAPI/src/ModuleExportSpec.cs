namespace GAPAPI
{
    /// <summary>
    /// What ExportModuleBySpec exports. It names the module itself, since the command has no
    /// other module argument.
    /// </summary>
    public class ModuleExportSpec
    {
        public string ModuleName { get; set; }
    }
}
