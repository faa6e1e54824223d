//目的：测试 CustomActions.CustomActionsInstaller 的安装与卸载
using System.Collections;
using System.IO;
using Xunit;

namespace CustomActions.Tests
{
    /// <summary>
    /// 安装与卸载的测试，共用输出目录下的文件
    /// </summary>
    public class CustomActionsInstallerTests
    {
        /// <summary>
        /// 程序集所在的目录
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(CustomActionsInstaller).Assembly.Location);

        /// <summary>
        /// 日志文件的路径
        /// </summary>
        private static readonly string LogFile = Path.Combine(Folder, "CustomActionsLog.txt");

        /// <summary>
        /// 64 位系统上运行虚拟串口安装程序后的日志行
        /// </summary>
        private const string VcpInstallLine = @"Install .*\\VCP_V1\.5\.0_Setup_W[78]_x64_64bits\.exe";

        /// <summary>
        /// WMI 替身的打印机文件
        /// </summary>
        private static readonly string PrintersFile = Path.Combine(Folder, "Printers.txt");

        /// <summary>
        /// 安装：运行两个驱动安装程序，并重命名打印机
        /// </summary>
        [Fact]
        public void InstallRunsDriverSetupsAndRenamesPrinter()
        {
            // With no printer file, ReadPrinters returns an empty list, so the last assertion
            // checks that Install leaves a file holding just the renamed line.
            File.Delete(PrintersFile);
            // Clearing the log means the text read below holds only entries from this run.
            File.Delete(LogFile);

            new CustomActionsInstaller().Install(new Hashtable());

            string log = File.ReadAllText(LogFile);
            Assert.Contains($"Install {Folder}\\Drivers\\Windows\\SP-DRV2144Win-N.exe", log);
            // The pattern accepts either the W7 or the W8 build of the 64-bit virtual COM setup,
            // under any folder.
            Assert.Matches(VcpInstallLine, log);
            Assert.DoesNotContain("Error", log);
            Assert.Equal(new[] { "D-Print DUAL" }, File.ReadAllLines(PrintersFile));
        }

        /// <summary>
        /// 安装：打印机驱动安装程序失败时记录错误，其余步骤照常进行
        /// </summary>
        [Fact]
        public void InstallGoesOnAfterFailedStep()
        {
            string setup = Path.Combine(Folder, "Drivers", "Windows", "SP-DRV2144Win-N.exe");
            // Moving the printer driver setup away makes that step fail; the finally block moves
            // it back so the other tests sharing this folder still find it.
            File.Move(setup, setup + ".moved");
            try
            {
                // Get compares whole lines with the text between the first pair of single quotes
                // in the query, so this line can be found and RenamePrinter rewrites it in place.
                File.WriteAllLines(PrintersFile, new[] { "80mm Series Printer" });
                File.Delete(LogFile);

                new CustomActionsInstaller().Install(new Hashtable());

                string log = File.ReadAllText(LogFile);
                // A failed step is logged by its bare file name followed by Error, not by the full
                // path logged on success.
                Assert.Contains("Install SP-DRV2144Win-N.exe Error", log);
                Assert.Matches(VcpInstallLine, log);
                Assert.Equal(new[] { "D-Print DUAL" }, File.ReadAllLines(PrintersFile));
            }
            finally
            {
                File.Move(setup + ".moved", setup);
            }
        }

        /// <summary>
        /// 卸载时记录虚拟串口的软件名
        /// </summary>
        [Fact]
        public void UninstallLogsVcpSetupName()
        {
            File.Delete(LogFile);

            new CustomActionsInstaller().Uninstall(new Hashtable());

            // Only the prefix is checked, and it must open the log, which holds because the log
            // was deleted first.
            Assert.StartsWith($"Uninstall {Folder}\\Drivers\\Virtual Com Driver\\VCP_V1.5.0_Setup_", File.ReadAllText(LogFile));
        }
    }
}
