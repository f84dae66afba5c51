/*
 * Runs the GAPPowerShellNP module in pwsh the way a user would. Start-GAPClient starts GAP4 for a
 * file in a per-test temporary folder, and the test checks the text the script prints. WithGap
 * wraps a script so that $gap is started first and always closed afterwards. Other tests drive
 * pwsh directly when they start, attach and close clients themselves. The "GAP4" collection keeps
 * these tests from running in parallel with the rest of that collection.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The GAPPowerShellNP module as its users run it: pwsh imports it, Start-GAPClient starts the
    /// GAP4 stand-in from the test output folder, and each script reads answers back through the
    /// object it returns.
    /// </summary>
    [Collection("GAP4")]
    public class StartGAPClientTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, so files a script creates or renames
        /// never collide between tests.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("gap").FullName;

        public StartGAPClientTests()
        {
            // The project file only has to exist; a missing name is refused with "not found".
            File.WriteAllText(Path.Combine(_folder, "demo.gap4"), "");
        }

        public void Dispose()
        {
            // The delete is recursive so that files written by scripts, such as a renamed project,
            // go with the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>Runs the script in pwsh with the module imported and $gap started for demo.gap4, then closes GAP4.</summary>
        private string WithGap(string script)
        {
            // The finally block closes GAP4 even when the script throws. The guard skips Close if
            // starting failed, and discarding its result keeps the output to the script's own
            // lines.
            return Pwsh($"$gap = Start-GAPClient demo.gap4 -ExePath $exe\ntry {{\n{script}\n}} finally {{ if ($gap) {{ $null = $gap.Close() }} }}");
        }

        private string Pwsh(string script)
        {
            // Runs the script with the folder as the place relative names resolve against:
            // demo.gap4 is reported as the folder path plus /demo.gap4.
            return Tests.Pwsh.Run(_folder, Path.Combine(AppContext.BaseDirectory, "GAPPowerShellNP.dll"), script);
        }

        [Fact]
        public void StartsGap4ForAProjectAttachesToItAgainAndStartsForATemplate()
        {
            File.WriteAllText(Path.Combine(_folder, "new.pr4"), "");
            // Disconnecting leaves GAP4 running, so the second Start-GAPClient attaches to it and
            // reads back the title set before. The template start then uses the current location
            // as the template path.
            var output = Pwsh(@"
$gap = Start-GAPClient demo.gap4 -ExePath $exe
$null = $gap.SetProjectTitle('kept')
$gap.DisconnectClient()
$again = Start-GAPClient demo.gap4 -ExePath $exe
'attached=' + $again.GetProjectTitle().Value + ' ' + $again.ProjectFileName.Value
$null = $again.Close()
$template = Start-GAPClient new.pr4 -ExePath $exe -TemplatePath (Get-Location)
'template=' + $template.ProjectFileName.Value
$null = $template.Close()");
            Assert.Contains($"attached=kept {_folder}/demo.gap4", output);
            Assert.Contains($"template={_folder}/new.pr4", output);
        }

        /// <summary>Both modules, the named-pipe one and the WCF one, check names the same way, piped ones too.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RefusesMissingUnrecognisedAndAbsentNames(bool wcf)
        {
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "");
            var module = wcf ? StartGAPClientWcfTests.Module : Path.Combine(AppContext.BaseDirectory, "GAPPowerShellNP.dll");
            // The first two names fail as non-terminating errors caught through -ErrorVariable.
            // The piped template is looked up beside the test binaries. Giving no name at all is
            // terminating and lands in the catch.
            var output = Tests.Pwsh.Run(_folder, module, @"
$r = Start-GAPClient missing.gap4 -ExePath $exe -ErrorVariable err -ErrorAction SilentlyContinue
'missing=' + ($null -eq $r) + ' ' + $err[0].Exception.Message
$r = Start-GAPClient notes.txt -ExePath $exe -ErrorVariable err -ErrorAction SilentlyContinue
'unrecognised=' + ($null -eq $r) + ' ' + $err[0].Exception.Message
$r = 'piped.pr4' | Start-GAPClient -ExePath $exe -ErrorVariable err -ErrorAction SilentlyContinue
'piped=' + ($null -eq $r) + ' ' + $err[0].Exception.Message
try { Start-GAPClient -ExePath $exe; 'none=returned' } catch { 'none=' + $_.Exception.Message }");
            Assert.Contains($"missing=True Project '{_folder}/missing.gap4' not found", output);
            Assert.Contains("unrecognised=True Filename 'notes.txt' is not recognized as a project- or template file", output);
            Assert.Contains($"piped=True Template '{AppContext.BaseDirectory}piped.pr4' not found", output);
            Assert.Contains("none=No project, module or template specified", output);
        }

        [Fact]
        public void HelpListsTheClientMethods()
        {
            var output = Pwsh("Get-GAPClientHelp");
            Assert.Contains("Method: SetProjectTitle", output);
            Assert.Contains("    - moduleName (String)", output);
        }

        /// <summary>One row a job group: what the first calls send, the next call reads back.</summary>
        [Theory]
        [InlineData("$gap.SetAlias('A1')", "$gap.Alias.Value", "A1")]
        [InlineData("$gap.SaveProjectAs('{folder}/renamed.gap4', 'c')", "$gap.GetProjectFileName().Value", "{folder}/renamed.gap4")]
        [InlineData("$gap.SetProjectTitle('T1')", "$gap.GetProjectTitle().Value", "T1")]
        [InlineData("$gap.SetModuleGroupPaths(@('G1/M1', 'G2/M2'))", "$gap.GetModuleGroupPaths().Value -join ','", "G1/M1,G2/M2")]
        [InlineData("$gap.AppendNewModule('M1'); $gap.InsertNewModuleBefore('M1', 'M0'); $gap.RenameModule('M1', 'M2'); $gap.SplitModule('M2', 'M3', 2); $gap.DeleteModule('M0')",
            "$gap.GetModuleNames().Value -join ','", "M2,M3")]
        [InlineData("$gap.SetDisallowBuildWhenLocked('M1', $true)", "$gap.GetDisallowBuildWhenLocked('M1').Value", "True")]
        [InlineData("$gap.SetModuleTitle('M1', 'MT')", "$gap.GetModuleTitle('M1').Value + '/' + $gap.GetModuleTitle('M2').Value", "MT/")]
        [InlineData("$gap.SetSheetDescription('M1', 2, 'S2')", "$gap.GetSheetDescription('M1', 2).Value", "S2")]
        [InlineData("$gap.ShowBlockUnits('B1', $true)", "$gap.IsBlockUnitsShown('B1').Value", "True")]
        [InlineData("$gap.SetInputValue('B1.IN1', '5')", "$gap.GetInputValue('B1.IN1').Value", "5")]
        public void JobGroupReadsBackWhatItSent(string send, string read, string expected)
        {
            // The expected value is matched with its trailing newline, so a read that only starts
            // with the expected text does not pass.
            var output = WithGap($"$null = {send.Replace("{folder}", _folder)}\n'read=' + ({read})");
            Assert.Contains("read=" + expected.Replace("{folder}", _folder) + "\n", output);
        }

        /// <summary>The groups whose commands GAP4 carries out without a value to read back.</summary>
        [Fact]
        public void EveryOtherJobGroupSucceeds()
        {
            var output = WithGap(@"
function Code($r) { if ($r -is [GAPAPI.Result]) { $r.ResultCode } else { $r.Result.ResultCode } }
'J1 ' + (Code $gap.GetGAPVersion())
'J5 ' + (Code $gap.PublishProject('1', 'me', 'first', $false))
'J11 ' + (Code $gap.ExportModule('M1', 'm1.axml', $true))
'J12 ' + (Code $gap.ImportTunables('tunables.csv', $true))
'J13 ' + (Code $gap.Compile(''))
'J14 ' + (Code $gap.GotoBlock('B1'))
'J15 ' + (Code $gap.StartMonitoring_ServlinkRedundant('127.0.0.1', '127.0.0.2', [GAPAPI.RedundantCPULabel]::Right))
'J16 ' + (Code $gap.GetBlockNamesForSheet('M1', 1))
'J18 ' + (Code $gap.SetBlockLocation('B1', 10, 20))
'J19 ' + (Code $gap.InsertRepeats('B1', 'R', 1, 2, 3, $false))
'J21 ' + (Code $gap.CreateLink('B1.OUT', 'B2.IN'))
'J22 ' + (Code $gap.Undo())
'J23 ' + (Code $gap.GetInputFieldDef_AllowedValues('AND', 'IN1'))");
            foreach (var group in new[] { "J1", "J5", "J11", "J12", "J13", "J14", "J15", "J16", "J18", "J19", "J21", "J22", "J23" })
            {
                // Each group's line must end right after Success, so a different code in a longer
                // line does not match.
                Assert.Contains($"{group} Success\n", output);
            }
        }

        /// <summary>Close succeeds every time, though GAP4 ends after its reply.</summary>
        [Fact]
        public void CallsAfterCloseReportThatGapHasExited()
        {
            var output = Pwsh(@"
$codes = foreach ($i in 1..12) {
    $gap = Start-GAPClient demo.gap4 -ExePath $exe
    $gap.Close().ResultCode
    Wait-Process -Name GAP4 -Timeout 10
}
'closed=' + @($codes | Where-Object { $_ -eq 'Success' }).Count
Start-Sleep -Milliseconds 200
$ping = $gap.Ping()
'ping=' + $ping.ResultCode + ' ' + $ping.Details + ' ' + $gap.TryPing()");
            Assert.Contains("closed=12", output);
            Assert.Contains("ping=EnvironmentError GAP process has exited False", output);
        }
    }
}
