/*
 * Holds program-wide settings as static fields filled by Config.InitConfig, small helpers, and the
 * scan engine. StartKilling runs on the calling thread: it collects the matching files under a
 * folder, publishes them through PathCollection and Ready, then checks each with Features.Match,
 * raising Killing per file and KillingFund per hit. Pause, Continue and Stop only change the
 * volatile CurrentState, which the loop polls before each file, so they act from another thread or
 * from a handler of those events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ServerWatcher
{
    /// <summary>
    /// 公共设置、工具方法与木马查杀
    /// </summary>
    public static class JSCom
    {
        /// <summary>
        /// 程序所在目录，以分隔符结尾
        /// </summary>
        public static readonly string RootPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

        public static string WatcherPath = "";
        public static bool IncludeSubdirectories = true;
        public static string WatcherFileType = "php;asp;aspx;jsp";
        public static bool WatcherEvent_Created = true;
        public static bool WatcherEvent_Changed = true;
        public static bool WatcherEvent_Deleted = true;
        public static bool WatcherEvent_Renamed = true;
        public static bool ClosingToNotify = false;
        public static bool AutoKill = false;
        public static bool AutoRemove = false;

        private static string autoRemovePath = RootPath + "quarantine" + Path.DirectorySeparatorChar;

        /// <summary>
        /// 隔离文件存放目录，调用处直接拼接文件名，所以总以分隔符结尾
        /// </summary>
        public static string AutoRemovePath
        {
            get { return autoRemovePath; }
            // Example: "D:\q" gets the platform separator appended, while "D:\q\" and "D:/q/" are
            // kept unchanged.
            set { autoRemovePath = value.EndsWith("\\") || value.EndsWith("/") ? value : value + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// 超过此大小（字节）的文件不检查
        /// </summary>
        public static long MaxFileSize = 1024 * 1024;

        /// <summary>
        /// Loaded during JSCom's static initialization; if reading the icon throws, the failure
        /// surfaces as a TypeInitializationException on use of JSCom.
        /// </summary>
        public static readonly Icon DefaultIcon = new Icon(RootPath + "images/ico/default.ico");

        public static string NowTime()
        {
            return NowTime("yyyy-MM-dd HH:mm:ss");
        }

        public static string NowTime(string format)
        {
            return DateTime.Now.ToString(format);
        }

        public static void ShowMessage(string msg)
        {
            MessageBox.Show(msg, "服务器文件监控软件");
        }

        /// <summary>
        /// 是否已设置了存在的监控目录
        /// </summary>
        public static bool WatcherPathSeted()
        {
            return WatcherPath != "" && Directory.Exists(WatcherPath);
        }

        #region 查杀
        public enum KillingState
        {
            Stop,
            Run,
            Pause
        }

        public delegate void KillingEvent(string fullPath, string msg);
        public delegate void KillingFundEvent(string fileName, string filePath, string fileType, string dangerous, string tip);
        public delegate void KillingDoneEvent();

        /// <summary>
        /// Static events keep their handlers across scans until removed, so a handler added for one
        /// scan also fires in later ones.
        /// </summary>
        public static event KillingEvent Killing;
        public static event KillingFundEvent KillingFund;
        public static event KillingDoneEvent BeginKilling;
        public static event KillingDoneEvent KillingDone;

        /// <summary>
        /// 本次要查杀的文件
        /// </summary>
        public static List<string> PathCollection = new List<string>();

        /// <summary>
        /// 文件收集完毕，PathCollection 可用
        /// </summary>
        public static volatile bool Ready = false;

        /// <summary>
        /// 已查杀的文件数
        /// </summary>
        public static volatile int Process = 0;

        /// <summary>
        /// Volatile so the scanning loop sees state changes made on other threads; Stop also stands
        /// for the idle state.
        /// </summary>
        public static volatile KillingState CurrentState = KillingState.Stop;

        public static void Pause()
        {
            CurrentState = KillingState.Pause;
        }

        public static void Continue()
        {
            CurrentState = KillingState.Run;
        }

        /// <summary>
        /// 停止查杀，只有正在查杀或暂停时才返回 true
        /// </summary>
        public static bool Stop()
        {
            // Returns false once a scan has finished by itself, because StartKilling sets Stop at
            // its end.
            if (CurrentState == KillingState.Stop)
            {
                return false;
            }
            CurrentState = KillingState.Stop;
            return true;
        }

        /// <summary>
        /// 查杀目录及子目录下指定类型的文件
        /// </summary>
        /// <param name="path">查杀目录</param>
        /// <param name="fileType">文件类型，多个用分号隔开，星号(*)为所有文件</param>
        public static void StartKilling(string path, string fileType)
        {
            DateTime begin = DateTime.Now;
            int fund = 0;
            CurrentState = KillingState.Run;
            // Ready is cleared and Process zeroed before BeginKilling handlers run, so they do not
            // see the previous scan's values.
            Ready = false;
            Process = 0;
            if (BeginKilling != null)
            {
                BeginKilling();
            }

            // Types are lower-cased and split on ';' without trimming: "php; asp" gives " asp",
            // which matches nothing, and "php;" gives an empty entry that admits files with no
            // extension.
            List<string> types = new List<string>(fileType.ToLower().Split(';'));
            List<string> files = new List<string>();
            // All files are listed before checking starts; a missing or unreadable folder throws
            // here, before Ready is set.
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                if (types.Contains("*") || types.Contains(Path.GetExtension(file).TrimStart('.').ToLower()))
                {
                    files.Add(file);
                }
            }
            PathCollection = files;
            Ready = true;

            foreach (string file in files)
            {
                // Polls every 100 ms while paused; a Stop during the pause ends this wait and the
                // check below breaks the loop.
                while (CurrentState == KillingState.Pause)
                {
                    Thread.Sleep(100);
                }
                if (CurrentState == KillingState.Stop)
                {
                    break;
                }
                // Counts every file reached, including ones skipped for size or failing to read;
                // this is the scanned count in the summary.
                Process++;
                if (Killing != null)
                {
                    Killing(file, "当前查杀位置：");
                }
                try
                {
                    FileInfo info = new FileInfo(file);
                    // Strictly greater: a file of exactly MaxFileSize bytes is still read.
                    if (info.Length > MaxFileSize)
                    {
                        continue;
                    }
                    Features feature = Features.Match(File.ReadAllText(file, Encoding.Default));
                    if (feature != null)
                    {
                        fund++;
                        if (KillingFund != null)
                        {
                            KillingFund(info.Name, file, info.Extension.TrimStart('.'), feature.Dangerous, feature.Tip);
                        }
                    }
                }
                catch (Exception exp)
                {
                    // A failed read is logged and the loop goes on; that file stays counted in
                    // Process but not in fund.
                    Log.AddException("查杀文件时，读取失败，文件路径：" + file + "，异常消息：" + exp.Message);
                }
            }

            // State becomes Stop before the modal message box, which holds this thread until
            // dismissed; KillingDone fires only after it closes.
            CurrentState = KillingState.Stop;
            // Example: 3 files reached and 2 hits in about a second give the format arguments 3,
            // "00:00:01" and 2; hh shows hours within a day only.
            ShowMessage(string.Format(Msg.KillingDoneMsg, Process, (DateTime.Now - begin).ToString(@"hh\:mm\:ss"), fund));
            if (KillingDone != null)
            {
                KillingDone();
            }
        }
        #endregion
    }
}
