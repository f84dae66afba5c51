using System.Management.Automation;
using System.IO;
using System;
using GAPAPI;
using System.Diagnostics;

namespace GAPPowerShellNP
{
    /// <summary>
    /// The 'Start-GAPClient' cmdlet is intended to start an instance of GAP using 
    /// a specified project or template file name.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Start, "GAPClient")]
    public class StartGAPCmdLet : PSCmdlet
    {
        #region Private Fields

        private string[] _fileNames;
        private string[] _exePath;
        private string[] _templatePath;

        /// <summary>
        /// Empty means no custom executable path was given, so GAP_PROGRAM_PATH falls back to the
        /// default install location.
        /// </summary>
        private string _gapProgramPath = string.Empty;

        /// <summary>
        /// Replaced by -TemplatePath, or by -ExePath when only that is given; otherwise templates
        /// resolve against this folder.
        /// </summary>
        private string TEMPLATE_PATH = @"C:\Program Files (x86)\Obtanix\GAP4\";

        #endregion

        #region Public Properties

        /// <summary>
        /// The 'name' parameters takes one or more file names (projects, templates).
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string[] Name
        {
            get { return _fileNames; }
            set { _fileNames = value; }
        }

        /// <summary>
        /// The 'ExePath' parameter is the path where the GAP4.exe file is located.
        /// </summary>
        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true)]
        public string[] ExePath
        {
            get { return _exePath; }
            set { _exePath = value; }
        }

        /// <summary>
        /// The 'TemplatePath' parameter is where the templates are located and used to create new projects (PR4, BL4).
        /// </summary>
        [Parameter(Position = 2, ValueFromPipelineByPropertyName = true)]
        public string[] TemplatePath
        {
            get { return _templatePath; }
            set { _templatePath = value; }
        }

        private string ProgramFilesPath
        {
            get
            {
                // Falls back to the regular Program Files folder when the x86 folder does not
                // exist.
                return Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                    : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
        }

        /// <summary>
        /// GAP Program patj depends on wether or not a custom path was specified.
        /// </summary>
        private string GAP_PROGRAM_PATH
        {
            get
            {
                return string.IsNullOrEmpty(_gapProgramPath)
                    ? Path.Combine(ProgramFilesPath, "Obtanix", "GAP4", "GAP4.exe")
                    : _gapProgramPath;
            }
            set
            {
                _gapProgramPath = value;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Process the 'Start-GAPClient' cmdlet.
        /// </summary>
        protected override void ProcessRecord()
        {
            // -ExePath parameter passed...
            if (_exePath != null && _exePath.Length != 0)
            {
                // Only the first -ExePath entry is used, and "GAP4.exe" is appended, so the value
                // must be a folder, not the executable itself.
                GAP_PROGRAM_PATH = Path.Combine(_exePath[0], "GAP4.exe");

                // -TemplatePath parameter passed...
                if (_templatePath != null && _templatePath.Length != 0)
                {
                    TEMPLATE_PATH = _templatePath[0];
                }
                else
                {
                    // Without -TemplatePath, templates are expected next to the executable;
                    // -TemplatePath is ignored unless -ExePath is also given.
                    TEMPLATE_PATH = _exePath[0];
                }
            }

            // Checked after the path settings so a call with no names fails as a whole instead of
            // writing per-file errors.
            if (_fileNames == null || _fileNames.Length == 0)
            {
                throw new Exception("No project, module or template specified");
            }

            // Try to start for each project (1 or more) that was specified...
            foreach (string s in _fileNames)
            {
                // One failing file does not stop the rest; its error is written and a null
                // placeholder keeps output position matching input position, e.g. names
                // "a.gap4","missing.gap4" yield a client then null.
                try
                {
                    WriteObject(StartGAPClient(s));
                }
                catch (Exception e)
                {
                    WriteError(new ErrorRecord(e, "Start-GAP", ErrorCategory.InvalidOperation, s));
                    WriteObject(null);
                    continue;
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Starts a GAP client for the given project or template file.
        /// </summary>
        /// <param name="fileName">The project or template file name.</param>
        /// <returns>The started client.</returns>
        /// <exception cref="Exception"></exception>
        private APIClient StartGAPClient(string fileName)
        {
            // Templates are looked up in the template path.
            if (API.IsTemplateFileName(fileName))
            {
                // Path.Combine returns fileName unchanged when it is already rooted, so an
                // absolute template path bypasses TEMPLATE_PATH.
                string templateFileName = Path.GetFullPath(Path.Combine(TEMPLATE_PATH, fileName));

                if (!File.Exists(templateFileName))
                {
                    string errorMsg = "Template '" + templateFileName + "' not found";
                    throw new Exception(errorMsg);
                }

                fileName = templateFileName;
            }
            // Otherwise, the project is in the current work directory.
            else if (API.IsProjectFileName(fileName))
            {
                // Resolved against the PowerShell location rather than the process working
                // directory, which can differ after Set-Location.
                fileName = Path.GetFullPath(Path.Combine(SessionState.Path.CurrentFileSystemLocation.Path, fileName));

                if (!File.Exists(fileName))
                {
                    throw new Exception("Project '" + fileName + "' not found");
                }
            }
            else
            {
                // Only names the API recognises as template or project files are accepted;
                // anything else fails before any process is started.
                throw new Exception("Filename '" + fileName + "' is not recognized as a project- or template file");
            }

            APIClient client = new APIClient();

            // The resolved full path is passed, so the started program does not depend on its own
            // working directory to find the file.
            client.Start(GAP_PROGRAM_PATH, fileName);

            return client;
        }

        #endregion
    }
}
