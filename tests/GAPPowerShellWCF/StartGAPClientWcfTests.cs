using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GAPAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The net48 GAPPowerShellWCF module in pwsh. No runtime here carries WCF over named pipes, so
    /// it runs up to the channel, whose failure comes back as the cmdlet's error. Tests that start
    /// GAP4 run one at a time: attaching probes every running GAP4, and one that another test ends
    /// meanwhile fails the attach.
    /// </summary>
    [Collection("GAP4")]
    public class StartGAPClientWcfTests : IDisposable
    {
        private static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory);
        internal static readonly string Module = Path.Combine(Output.Parent.Parent.Parent.Parent.FullName,
            "GAPPowerShellWCF", "bin", Output.Parent.Name, "net48", "GAPPowerShellWCF.dll");
        private readonly string _folder = Directory.CreateTempSubdirectory("gapwcf").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void EveryClientMethodHasTheContractOperationItCalls()
        {
            var module = Assembly.LoadFrom(Module);
            var operations = module.GetType("GAPAPI.IAPI").GetMethods();
            var wrappers = module.GetType("GAPPowerShellWCF.APIClient").GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => !m.IsSpecialName && m.ReturnType.Namespace == typeof(Result).Namespace).ToArray();

            Assert.Equal(278, wrappers.Length);
            Assert.Equal(wrappers.Length, operations.Length);
            foreach (var wrapper in wrappers)
            {
                var operation = operations.SingleOrDefault(o => o.Name == wrapper.Name);
                Assert.True(operation != null, $"IAPI lacks {wrapper.Name}");
                Assert.Equal(wrapper.ReturnType, operation.ReturnType);
                Assert.Equal(wrapper.GetParameters().Select(p => p.ParameterType), operation.GetParameters().Select(p => p.ParameterType));
            }
        }

        [Fact]
        public void StartsGap4AndReportsTheMissingTransportAsAnError()
        {
            File.WriteAllText(Path.Combine(_folder, "demo.gap4"), "");
            var output = Pwsh.Run(_folder, Module, @"
$r = Start-GAPClient demo.gap4 -ExePath $exe -ErrorVariable err -ErrorAction SilentlyContinue
$started = Get-Process GAP4 | Where-Object { [IO.File]::ReadAllText(""/proc/$($_.Id)/cmdline"").Contains((Get-Location).Path) }
'started=' + @($started).Count + ' null=' + ($null -eq $r) + ' ' + $err[0].Exception.Message");
            Assert.Contains("started=1 null=True Could not load type 'System.ServiceModel.NetNamedPipeBinding'", output);
        }
    }
}
