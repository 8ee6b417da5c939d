using System.IO;
using Xunit;

namespace Tests
{
    public class CustomInstallTests
    {
        [Fact]
        public void EntryPointPrintsItsMessage()
        {
            string exe = Path.Combine(Run.Root, "001_CustomInstall/bin/Debug/net48/CustomInstall.exe");
            Assert.Contains("postinstalling...", Run.Mono(exe, ""));
        }
    }
}
