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
        /// 卸载时记录虚拟串口的软件名
        /// </summary>
        [Fact]
        public void UninstallLogsVcpSetupName()
        {
            File.Delete(LogFile);

            new CustomActionsInstaller().Uninstall(new Hashtable());

            Assert.StartsWith($"Uninstall {Folder}\\Drivers\\Virtual Com Driver\\VCP_V1.5.0_Setup_", File.ReadAllText(LogFile));
        }
    }
}
