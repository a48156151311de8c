/*
 * Records the watcher's activity as daily text logs under JSCom.RootPath, and acts on files whose
 * content Features.IsMatch flags. Every logging method goes through Write, which appends one
 * timestamped line to a file named after the current day, in a folder chosen by the caller.
 * AddWatcherLog is the main path. It reads a changed file and tests its content. On a match it
 * logs the file, raises a tray balloon through the shared notify icon, and then deletes or
 * quarantines the file according to the JSCom flags.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace ServerWatcher
{
    public class Log
    {
        /// <summary>
        /// Tray icon used for balloon warnings; while it is null, NoticeNotify shows nothing.
        /// </summary>
        public static NotifyIcon notify = null;

        public static void AddException(string msg)
        {
            string logPath = JSCom.RootPath + "/exception/";
            Write(logPath, msg);
        }

        public static void KillingAndSuspicious(string path)
        {
            string logPath = JSCom.RootPath + "/killLog/Suspicious/";
            Write(logPath, path);
        }

        public static void AddKillLog(string msg)
        {
            string logPath = JSCom.RootPath + "/killLog/";
            Write(logPath, msg);
        }

        /// <summary>
        /// 当有新文件时就记录日志
        /// </summary>
        public static void AddWatcherLog(string changeType, string filePath)
        {
            string logPath = JSCom.RootPath + "/watcherLog/";
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo fileinfo = new FileInfo(filePath);
                    // Files larger than JSCom.MaxFileSize are neither scanned nor logged, because
                    // this return also skips the watcher log line at the end of the method.
                    if (fileinfo.Length > JSCom.MaxFileSize)
                    {
                        return;
                    }
                    // 文件可能仍被写入程序打开，按共享读写方式读取
                    string content;
                    using (StreamReader reader = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.Default))
                    {
                        content = reader.ReadToEnd();
                    }
                    if (Features.IsMatch(content))
                    {
                        Write(logPath + "/Suspicious/", changeType + filePath);
                        NoticeNotify(changeType + filePath);
                        // AutoKill is checked first, so when both flags are set the file is
                        // deleted and never moved.
                        if (JSCom.AutoKill)
                        {
                            DeleteFile(filePath);
                        }
                        else if (JSCom.AutoRemove)
                        {
                            MoveFile(filePath);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // 读不到文件（如被独占）时记下异常，监控日志照常记录
                AddException("监控文件时，读取文件失败，文件路径：" + filePath + "，异常消息：" + exp.Message);
            }
            // Every existing file within the limit gets a normal log line, matched, unreadable or
            // not; a path that no longer exists still gets one.
            Write(logPath, changeType + filePath);
        }

        /// <summary>
        /// 写入日志文件
        /// </summary>
        /// <param name="logPath">日志所在的目录</param>
        /// <param name="msg">要记录的日志文本</param>
        private static void Write(string logPath, string msg)
        {
            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                // A line reads as the NowTime text, a full-width colon, then the message. Any
                // failure, such as a locked log file, is swallowed, so logging never throws back
                // to the caller.
                File.AppendAllText(logPath + JSCom.NowTime("yyyyMMdd") + ".log", JSCom.NowTime() + "：" + msg + "\r\n");
            }
            catch { }
        }

        private static void NoticeNotify(string msg)
        {
            if (notify != null)
            {
                notify.ShowBalloonTip(3000, "发现异常", msg, ToolTipIcon.Warning);
            }
        }

        private static void MoveFile(string filePath)
        {
            try
            {
                File.Move(filePath, JSCom.AutoRemovePath + JSCom.NowTime("yyyyMMddHHmmss") + "@-" + filePath.Replace(":", "@@").Replace("\\", "@_").Replace("/", "@_"));
                // The kill log gets the path only after the move succeeded; a failed move goes to
                // the exception log instead, and the same holds for DeleteFile.
                KillingAndSuspicious(filePath);
            }
            catch (Exception exp)
            {
                AddException("监控文件时，自动隔离失败，文件路径：" + filePath + "，异常消息：" + exp.Message);
            }
        }

        private static void DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
                KillingAndSuspicious(filePath);
            }
            catch (Exception exp)
            {
                AddException("监控文件时，自动删除失败，文件路径：" + filePath + "，异常消息：" + exp.Message);
            }
        }
    }
}
