/*
 * Thin wrappers over Process.Start: Open passes its argument to explorer.exe, and Exec runs the
 * given file with the given arguments.
 */
using System.Diagnostics;

namespace ServerWatcher
{
    public class Explorer
    {
        /// <summary>
        /// 用资源管理器打开目录，参数为 "/select,文件" 时打开所在目录并选中该文件
        /// </summary>
        public static void Open(string arg)
        {
            Process.Start("explorer.exe", arg);
        }

        /// <summary>
        /// 运行程序
        /// </summary>
        public static void Exec(string file, string args)
        {
            Process.Start(file, args);
        }
    }
}
