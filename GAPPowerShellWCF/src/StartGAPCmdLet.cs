/*
 * A PowerShell cmdlet that, for each file name given, outputs an APIClient connected to a program
 * instance that has that file open. ProcessRecord first applies the optional ExePath and
 * TemplatePath values to the path fields shared by the helpers, then calls StartGAPClient once per
 * name. Template names are looked up in TEMPLATE_PATH and then TEMPLATE_PATH3, and always start a
 * new process. Project names are resolved against the current PowerShell location, and a running
 * process that already has that project open is reused before LaunchNewGAP is tried. A failure for
 * one name is written as an error record followed by a null output, so the remaining names are
 * still processed.
 */
using System;
using System.Management.Automation;
using System.Diagnostics;
using GAPAPI;
using System.Threading;
using System.IO;

namespace GAPPowerShellWCF
{
    [Cmdlet(VerbsLifecycle.Start, "GAPClient")]
    public class StartGAPCmdLet : PSCmdlet
    {
        /// <summary>
        /// Every entry of _fileNames is processed, but only the first element of _exePath and
        /// _templatePath is ever read.
        /// </summary>
        private string[] _fileNames;
        private string[] _exePath;
        private string[] _templatePath;

        [Parameter
        (
            Position = 0,
            ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true
        )]
        public string[] Name
        {
            get
            {
                return _fileNames;
            }
            set { _fileNames = value; }
        }

        [Parameter
        (
            Position = 1,
            ValueFromPipelineByPropertyName = true
        )]
        public string[] ExePath
        {
            get
            {
                return _exePath;
            }
            set 
            { 
                _exePath = value;
            }
        }

        [Parameter
        (
            Position = 2,
            ValueFromPipelineByPropertyName = true
        )]
        public string[] TemplatePath
        {
            get
            {
                return _templatePath;
            }
            set
            {
                _templatePath = value;

            }
        }

        /// <summary>
        /// A missing Name throws a terminating exception rather than writing an error record, so
        /// the whole pipeline stops.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (_exePath != null && _exePath.Length > 0)
            {
                // The setter stores this in _gapProgramPath, which replaces the Program Files
                // default for launching and for matching running processes. For example, ExePath
                // "D:\Tools" gives "D:\Tools\GAP4.exe".
                GAP_PROGRAM_PATH = Path.Combine(_exePath[0], "GAP4.exe");

                if(_templatePath != null && _templatePath.Length > 0)
                {
                    TEMPLATE_PATH = _templatePath[0];
                }
                else
                {
                    // Without TemplatePath, templates are looked up in the same folder as the
                    // executable.
                    TEMPLATE_PATH = _exePath[0];
                }
            }

            if(_fileNames == null || _fileNames.Length == 0)
            {
                throw new Exception("No project, module or template specified");
            }

            foreach (var fileName in _fileNames)
            {
                try
                {
                    this.WriteObject(StartGAPClient(fileName));

                }
                catch (Exception ex)
                {
                    WriteError(new ErrorRecord(ex, "Start-GAP", ErrorCategory.InvalidOperation, fileName));
                    // The null keeps one output per input name, so callers can line results up
                    // with the names they passed.
                    WriteObject(null);
                }
            }


        }


        private string _gapProgramPath = string.Empty;

        /// <summary>
        /// The x86 folder is used when it exists, and the plain Program Files folder otherwise.
        /// </summary>
        private string ProgramFilesPath
        {
            get
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)))
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                }
            }
        }

        private string TEMPLATE_PATH = @"C:\Program Files (x86)\Obtanix\GAP4\";
        private string TEMPLATE_PATH3 = @"C:\Program Files (x86)\Obtanix\GAP3\";

        /// <summary>
        /// An empty _gapProgramPath means no ExePath was given, so the default install location is
        /// used.
        /// </summary>
        private string GAP_PROGRAM_PATH
        {
            get
            {
                if (!string.IsNullOrEmpty(_gapProgramPath))
                {
                    return _gapProgramPath;
                }

                return Path.Combine(ProgramFilesPath, @"Obtanix\GAP4\GAP4.exe");

            }
            set
            {
                _gapProgramPath = value;
            }
        }

        /// <summary>
        /// ExePath does not affect this path; it is always built from ProgramFilesPath.
        /// </summary>
        private string GAP_3_0_PROGRAM_PATH
        {
            get
            {
                return Path.Combine(ProgramFilesPath, @"Obtanix\GAP3\GAP.exe");
            }
        }

        /// <summary>
        /// Scans processes named exeRootname and asks each matching one which project it has open.
        /// It returns the first whose project path equals projectFileName, ignoring case. Any
        /// exception, such as being denied access to MainModule or a failed API call, skips that
        /// process. It returns null when nothing matches.
        /// </summary>
        private APIClient ConnectExistingGAP(string projectFileName, string exeRootname = "GAP4")
        {
            var exe = exeRootname == "GAP4" ? GAP_PROGRAM_PATH : GAP_3_0_PROGRAM_PATH;

            foreach (var process in Process.GetProcessesByName(exeRootname))
            {
                try
                {
                    // The full executable path must match, so a process with the same name started
                    // from another folder is ignored.
                    if (!exe.Equals(process.MainModule.FileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        process.Dispose();
                        continue;
                    }

                    var client = new APIClient(process);
                    StringResult projectFileNameResult = client.GetProjectFileName();
                    // A process that does not answer with Success is skipped, not treated as a
                    // match.
                    if (projectFileNameResult.Result.ResultCode == ResultCode.Success)
                    {
                        var processFileName = projectFileNameResult.Value;
                        if (projectFileName.Equals(processFileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return client;
                        }
                     }

                }
                catch
                {
                    // Carry on
                }
                // Only the process of the returned client is kept.
                process.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Always starts GAP_PROGRAM_PATH, even when the project could otherwise have been handled
        /// by the older executable.
        /// </summary>
        private APIClient LaunchNewGAP(string fileName)
        {
            Process process = new Process();
            process.StartInfo.FileName = GAP_PROGRAM_PATH;
            // The quotes keep a path that contains spaces as a single argument.
            process.StartInfo.Arguments = "\"" + fileName + "\"";

            // Major version 6 or higher means Vista or later.
            if (Environment.OSVersion.Version.Major >= 6) // Vista or higher
            {
                process.StartInfo.UseShellExecute = true;
            }

            if (!process.Start())
            {
                throw new Exception("Process start failed '" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "'");
            }

            var client = new APIClient(process);

            // Wait till client is responding, as long as the named-pipe module waits for a start
            var timeoutTime = DateTime.Now.AddMilliseconds(20000);
            // Pings every 100 ms for up to 20 s. The loop stops early with an error if the process
            // exits. The timeout is checked only after each sleep, so the real wait can run
            // slightly past 20 s.
            while (!client.TryPing())
            {
                Thread.Sleep(100);

                if (process.HasExited)
                {
                    throw new Exception("Process has exited '" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "'");
                }
                if (timeoutTime < DateTime.Now)
                {
                    throw new Exception("Timed out waiting for GAP to start.");
                }
            }

            return client;
        }

        private APIClient StartGAPClient(string fileName)
        {
            // Check project file name
            if (API.IsTemplateFileName(fileName))
            {
                // Path.Combine ignores TEMPLATE_PATH when fileName is already rooted, so absolute
                // template paths pass through unchanged.
                var templateFile = Path.GetFullPath(Path.Combine(TEMPLATE_PATH, fileName));

                if (!File.Exists(templateFile))
                {
                    var errorMessage = "Template '" + templateFile + "' not found";

                    // The message keeps both paths that were tried, so the error lists every
                    // failed location.
                    templateFile = Path.GetFullPath(Path.Combine(TEMPLATE_PATH3, fileName));

                    if (!File.Exists(templateFile))
                    {
                        errorMessage += "\nTemplate '" + templateFile + "' not found";

                        throw new Exception(errorMessage);
                    }
                }

                // Templates are never matched against running processes; control falls through to
                // LaunchNewGAP.
                fileName = templateFile;

            }
            else if (API.IsProjectFileName(fileName))
            {
                // The name is resolved against PowerShell's current location, which can differ
                // from the process working directory that Path.GetFullPath alone would use.
                fileName = Path.GetFullPath(Path.Combine(SessionState.Path.CurrentFileSystemLocation.Path, fileName));

                if (!File.Exists(fileName))
                {
                    throw new Exception("Project '" + fileName + "' not found");
                }

                // Look for existing GAP with this project open
                var apiClient = ConnectExistingGAP(fileName);

                if (apiClient == null)
                {
                    // The second search uses the process name "GAP" together with
                    // GAP_3_0_PROGRAM_PATH.
                    apiClient = ConnectExistingGAP(fileName, "GAP");
                }

                if (apiClient != null)
                {
                    return apiClient;
                }
            }
            else
            {
                throw new Exception("Filename '" + fileName + "' is not recognized as a project- or template file");
            }

            return LaunchNewGAP(fileName);
        }
    }
}
