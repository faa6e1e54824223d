//目的：WMI 打印机的替身 (stand-in for WMI's printers, which Mono's System.Management does not implement)。打印机是程序集旁 Printers.txt 的各行。
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// WMI 的路径
    /// </summary>
    public class ManagementPath
    {
        /// <summary>
        /// 默认路径
        /// </summary>
        public static ManagementPath DefaultPath { get; } = new ManagementPath();
    }

    /// <summary>
    /// WMI 的作用域
    /// </summary>
    public class ManagementScope
    {
        /// <summary>
        /// 按路径建立作用域
        /// </summary>
        /// <param name="path"></param>
        public ManagementScope(ManagementPath path)
        {
        }

        /// <summary>
        /// 连接：打印机文件随时可读，无需连接
        /// </summary>
        public void Connect()
        {
        }
    }

    /// <summary>
    /// WQL 查询
    /// </summary>
    public class ObjectQuery
    {
        /// <summary>
        /// 查询语句
        /// </summary>
        internal string QueryString { get; set; }
    }

    /// <summary>
    /// SELECT 查询
    /// </summary>
    public class SelectQuery : ObjectQuery
    {
        /// <summary>
        /// 按语句建立查询
        /// </summary>
        /// <param name="queryOrClassName"></param>
        public SelectQuery(string queryOrClassName)
        {
            QueryString = queryOrClassName;
        }
    }

    /// <summary>
    /// 按查询找打印机
    /// </summary>
    public class ManagementObjectSearcher
    {
        /// <summary>
        /// 查询
        /// </summary>
        private readonly ObjectQuery query;

        /// <summary>
        /// 按作用域与查询建立
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="query"></param>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// 返回名称等于查询中引号内文字的打印机
        /// </summary>
        /// <returns></returns>
        public ManagementObjectCollection Get()
        {
            string text = query.QueryString;
            StringBuilder literal = new StringBuilder();
            for (int i = text.IndexOf('\'') + 1; i < text.Length && text[i] != '\''; i++)
            {
                if (text[i] == '\\')
                    i++;
                literal.Append(text[i]);
            }
            string name = literal.ToString();
            return new ManagementObjectCollection(ManagementObject.ReadPrinters()
                .Where(printer => printer == name)
                .Select(printer => new ManagementObject(printer)).ToList());
        }
    }

    /// <summary>
    /// 查询得到的打印机
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        /// <summary>
        /// 打印机
        /// </summary>
        private readonly List<ManagementObject> printers;

        /// <summary>
        /// 按打印机建立
        /// </summary>
        /// <param name="printers"></param>
        internal ManagementObjectCollection(List<ManagementObject> printers)
        {
            this.printers = printers;
        }

        /// <summary>
        /// 打印机的数量
        /// </summary>
        public int Count => printers.Count;

        /// <summary>
        /// 逐个返回打印机
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator() => printers.GetEnumerator();
    }

    /// <summary>
    /// 一台打印机，即 Printers.txt 的一行
    /// </summary>
    public class ManagementObject
    {
        /// <summary>
        /// 打印机文件的路径
        /// </summary>
        private static readonly string FilePrinters = Path.Combine(Path.GetDirectoryName(typeof(ManagementObject).Assembly.Location), "Printers.txt");

        /// <summary>
        /// 打印机的名称
        /// </summary>
        private string name;

        /// <summary>
        /// 按名称建立
        /// </summary>
        /// <param name="name"></param>
        internal ManagementObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// 读所有打印机的名称，没有文件时为空
        /// </summary>
        /// <returns></returns>
        internal static List<string> ReadPrinters()
        {
            return File.Exists(FilePrinters) ? File.ReadAllLines(FilePrinters).ToList() : new List<string>();
        }

        /// <summary>
        /// 调用方法：RenamePrinter 把这台打印机的一行改为新名称
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "RenamePrinter")
                throw new NotSupportedException(methodName);
            List<string> printers = ReadPrinters();
            int index = printers.IndexOf(name);
            name = (string)args[0];
            printers[index] = name;
            File.WriteAllLines(FilePrinters, printers);
            return 0;
        }
    }
}
