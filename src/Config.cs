/*
 * Loads the settings saved by the options window into JSCom's static fields; each key=value line
 * sets one field, and a missing file or an unknown key leaves the current values as they are.
 */
using System.IO;
using System.Text;

namespace ServerWatcher
{
    public class Config
    {
        /// <summary>
        /// 读取 config\ini.ini（选项窗口保存的设置），文件不存在时保留默认设置
        /// </summary>
        public static void InitConfig()
        {
            string iniPath = JSCom.RootPath + "config\\ini.ini";
            if (!File.Exists(iniPath))
            {
                return;
            }
            // Lines are read with the system default code page; a line without '=' is skipped, and
            // when a key repeats, the last line wins.
            foreach (string line in File.ReadAllLines(iniPath, Encoding.Default))
            {
                int index = line.IndexOf('=');
                if (index < 0)
                {
                    continue;
                }
                // The value is everything after the first '=', so "AutoRemovePath=D:\q=1" yields
                // "D:\q=1"; keys are matched exactly, so "WatcherPath =x" with a space sets
                // nothing.
                string value = line.Substring(index + 1);
                // Only the exact text "1" counts as true; "true" or "1 " gives false.
                bool flag = value == "1";
                switch (line.Substring(0, index))
                {
                    case "WatcherPath":
                        JSCom.WatcherPath = value;
                        break;
                    case "IncludeSubdirectories":
                        JSCom.IncludeSubdirectories = flag;
                        break;
                    case "WatcherFileType":
                        JSCom.WatcherFileType = value;
                        break;
                    case "WatcherEventChanged":
                        JSCom.WatcherEvent_Changed = flag;
                        break;
                    case "WatcherEventDeleted":
                        JSCom.WatcherEvent_Deleted = flag;
                        break;
                    case "WatcherEventCreated":
                        JSCom.WatcherEvent_Created = flag;
                        break;
                    case "WatcherEventRenamed":
                        JSCom.WatcherEvent_Renamed = flag;
                        break;
                    case "ClosingToNotify":
                        JSCom.ClosingToNotify = flag;
                        break;
                    case "AutoKill":
                        JSCom.AutoKill = flag;
                        break;
                    case "AutoRemove":
                        JSCom.AutoRemove = flag;
                        break;
                    // The AutoRemovePath setter appends a separator when the value lacks one.
                    case "AutoRemovePath":
                        JSCom.AutoRemovePath = value;
                        break;
                }
            }
        }
    }
}
