//目的：将CustomActions.CustomActions包导入到setup.msi中
//参考连接：
//https://code.msdn.microsoft.com/Using-custom-actions-with-5446c0d9/view/SourceCode
//https://www.codeproject.com/Questions/503040/How-to-add-a-project-output-to-Custom-Actions-in-m
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;

namespace CustomActions
{
    /// <summary>
    /// 自定义安装程序类
    /// </summary>
    [RunInstaller(true)]
    public class CustomActionsInstaller : Installer
    {
        /// <summary>
        /// 安装保存的log文件名 2021.11.11
        /// </summary>
        private const string FILE_LOG_NAME = "CustomActionsLog.txt";
        /// <summary>
        /// 安装的尝试次数 2021.11.11
        /// </summary>
        private const int QUANTITY_OF_ATTEMPTS_RENAME_PRINTER = 5;
        /// <summary>
        /// 尝试安装之间的时间 2021.11.11
        /// </summary>
        private const int TIMEOUT_IN_BETWEEN_ATTEMPTS = 5000;
        /// <summary>
        /// 称重打印机的默认名称
        /// </summary>
        private const string DEFAULT_PRINTER_NAME = "80mm Series Printer";
        /// <summary>
        /// 称重打印机更改的名称
        /// </summary>
        private const string CUSTOM_PRINTER_NAME = "D-Print DUAL";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 构造函数，初始化种类。2021.11.11
        /// </summary>
        public CustomActionsInstaller()
        {
            // Creates the container that Dispose later releases; without this call components
            // stays null and Dispose skips it.
            InitializeComponent();
        }

        /// <summary>
        /// 重定义称重打印机的名称 2021.11.11
        /// </summary>
        /// <param name="sPrinterName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private bool RenamePrinter(string sPrinterName, string newName)
        {
            try
            {
                // Binds to the local default WMI namespace; a failure in Connect or in the query
                // lands in the catch below, which logs it and returns false.
                ManagementScope scope = new ManagementScope(ManagementPath.DefaultPath);
                scope.Connect();

                // Backslashes are doubled first and then single quotes get a backslash, so the
                // name can sit inside a WQL string literal. For example, A'B becomes A\'B. In the
                // other order, the backslash added for the quote would then be doubled.
                ObjectQuery printerQuery = new SelectQuery("SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, printerQuery);
                ManagementObjectCollection printers = searcher.Get();
                // When no printer carries the name, control falls through to return false, so the
                // loop in Install tries again.
                if (printers.Count != 0)
                    foreach (ManagementObject printer in printers)
                    {
                        // Only the first matching printer is renamed, and true is returned as soon
                        // as InvokeMethod comes back without throwing.
                        printer.InvokeMethod("RenamePrinter", new Object[] { newName });
                        return true;
                    }
                return false;
            }
            catch (Exception ex)
            {
                // Any WMI exception is logged and reported as false, so the retry loop in Install
                // keeps going instead of stopping the installation.
                WriteLog($"Install Rename Printer Error - {ex}");
                return false;
            }
        }

        /// <summary>
        /// 启动时录入 2021.11.11
        /// 录入: 编译、下载应用程序生成的 .exe 所在路径下 Drivers\Windows\SP-DRV2144Win-N.exe
        /// 录入: 编译、下载应用程序生成的 .exe 所在路径下 Drivers\Virtual Com Driver\(__).exe
        /// </summary>
        /// <param name="savedState"></param>
        public override void Install(IDictionary savedState)
        {
            // The base installer's standard steps run before any driver setup is launched.
            base.Install(savedState);
            string fileName = string.Empty;
            int quantityOfAttempts = 0;
            bool success = false;
            #region 录入: 称重打印机驱动
            try
            {
                // The driver setup is looked up under Drivers\Windows next to the folder that
                // holds this assembly.
                fileName = $"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\Drivers\\Windows\\SP-DRV2144Win-N.exe";
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = fileName
                    }
                };
                process.Start();
                // Blocks until the driver setup exits, so the virtual COM package and the rename
                // start only afterwards.
                process.WaitForExit();
                WriteLog($"Install {fileName}");
            }
            catch (Exception ex)
            {
                // A missing file or a failed start is only logged; installation goes on with the
                // next step.
                WriteLog($"Install SP-DRV2144Win-N.exe Error - {ex}");
            }
            #endregion

            #region 录入: 虚拟串口
            try
            {
                // Picks the virtual COM port package that matches the OS version and bitness.
                fileName = GetFileVCPName();
                // The fixed argument string is passed to the package unchanged.
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = fileName,
                        Arguments = " /S /v /qn "
                    }
                };
                process.Start();
                process.WaitForExit();
                WriteLog($"Install {fileName}");
            }
            catch (Exception ex)
            {
                WriteLog($"Install VCP_V1.5.0_Setup Error - {ex}");
            }
            #endregion

            #region 录入: 重名化打印机的名称
            // Up to QUANTITY_OF_ATTEMPTS_RENAME_PRINTER tries, and the loop ends at the first
            // success. The sleep also runs after a success, so a first-try rename still costs 5 s.
            // A printer that is never found costs 5 × 5000 ms = 25 s.
            do
            {
                success = RenamePrinter(DEFAULT_PRINTER_NAME, CUSTOM_PRINTER_NAME);
                Thread.Sleep(TIMEOUT_IN_BETWEEN_ATTEMPTS);
                quantityOfAttempts++;
            }
            while (quantityOfAttempts < QUANTITY_OF_ATTEMPTS_RENAME_PRINTER && !success);

            #endregion
        }

        /// <summary>
        /// 卸载时记录 2021.11.11
        /// 记录: Virtual Com Driver\(__).exe
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            // Uninstall resolves the package path and logs it, but does not launch the package.
            base.Uninstall(savedState);

            #region 记录: 虚拟串口
            try
            {
                // Computed the same way as during Install, so the logged name matches the
                // installed package while the OS is unchanged.
                string fileName = GetFileVCPName();
                WriteLog($"Uninstall {fileName}");
            }
            catch (Exception ex)
            {
                WriteLog($"Uninstall Error - {ex}");
            }
            #endregion
        }

        /// <summary>
        /// 按当前操作系统获取对应虚拟串口的软件 2021.11.11
        /// </summary>
        /// <returns></returns>
        private string GetFileVCPName()
        {
            bool is64 = Environment.Is64BitOperatingSystem;
            OperatingSystem osVer = Environment.OSVersion;
            // Base name; an OS suffix and then a bitness suffix with extension are appended to it.
            string result = "VCP_V1.5.0_Setup";
            // Major 10 and above gives _W8. Major 6 gives _W8 for minor 2 or higher (6.2, 6.3) and
            // _W7 for 6.0 or 6.1. Any major below 6 gives _W7.
            switch (osVer.Version.Major)
            {
                case 10:
                    result += "_W8";
                    break;
                case 6:
                    if (osVer.Version.Minor >= 2)
                        result += "_W8";
                    else
                        result += "_W7";
                    break;
                default:
                    if (osVer.Version.Major > 10)
                        result += "_W8";
                    else
                        result += "_W7";
                    break;
            }

            // On 64-bit Windows 6.1 this gives VCP_V1.5.0_Setup_W7_x64_64bits.exe. On 32-bit
            // Windows 10 it gives VCP_V1.5.0_Setup_W8_x86_32bits.exe.
            if (is64)
                result += "_x64_64bits.exe";
            else
                result += "_x86_32bits.exe";
            // The package is resolved under Drivers\Virtual Com Driver, beside the executing
            // assembly.
            return $"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\Drivers\\Virtual Com Driver\\{result}";
        }

        /// <summary>
        /// 写Log 2021.11.11
        /// </summary>
        /// <param name="line"></param>
        private void WriteLog(string line)
        {
            // Append mode creates the file when it is absent and adds to it otherwise, so lines
            // from Install and Uninstall build up in one log beside the assembly. The using block
            // closes the file after each line.
            using (StreamWriter writer = new StreamWriter($"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\{FILE_LOG_NAME}", true))
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is released only when called through Dispose, not during finalization,
            // and only when InitializeComponent has created it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
