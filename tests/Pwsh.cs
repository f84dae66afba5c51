using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>Runs scripts in pwsh, the PowerShell tool of the repo's tool manifest, as the modules' users do.</summary>
    internal static class Pwsh
    {
        /// <summary>
        /// Runs the script in the folder, with the module imported and $exe set to the test output
        /// folder, where the GAP4 stand-in is. Returns what it wrote to output and error.
        /// </summary>
        public static string Run(string folder, string module, string script)
        {
            var scriptFile = Path.Combine(folder, "test.ps1");
            File.WriteAllText(scriptFile, $"$exe = '{AppContext.BaseDirectory}'\nSet-Location '{folder}'\nImport-Module '{module}'\n{script}\n");
            var start = new ProcessStartInfo("dotnet", $"pwsh -NoProfile -NonInteractive -File \"{scriptFile}\"")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var pwsh = Process.Start(start);
            var output = pwsh.StandardOutput.ReadToEndAsync();
            var error = pwsh.StandardError.ReadToEndAsync();
            var finished = pwsh.WaitForExit(60000);
            // A GAP4 left running holds pwsh's output open; it is ended with its script.
            foreach (var gap4 in Process.GetProcessesByName("GAP4"))
            {
                if (File.ReadAllText($"/proc/{gap4.Id}/cmdline").Contains(folder))
                {
                    gap4.Kill();
                }
            }
            Assert.True(finished, "pwsh did not finish");
            return output.Result + error.Result;
        }
    }
}
