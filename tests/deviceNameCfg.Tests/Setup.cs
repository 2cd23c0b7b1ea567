using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using deviceNameCfg.Common;
using Xunit;

// The program's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace deviceNameCfg.Tests
{
    static class Setup
    {
        /// <summary>
        /// Before any test: GB2312 as on .NET Framework, and the config file and config log in a
        /// temporary folder. The test host keeps its few pool threads blocked at times, and the
        /// UDP receive callback waited up to a second for one: enough pool threads from the start.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            System.Threading.ThreadPool.SetMinThreads(16, 16);
            string dir = Path.Combine(Path.GetTempPath(), "deviceNameCfg.Tests." + System.Environment.ProcessId);
            Directory.CreateDirectory(dir);
            Globel._ConfigFilePath = Path.Combine(dir, "config.txt");
            Globel._PRGLogFilePath = Path.Combine(dir, "PRG.txt");
        }
    }
}
