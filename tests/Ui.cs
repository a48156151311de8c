/*
 * Runs the Windows Forms program under xUnit by sending each test body to one STA thread and by
 * reaching private members through reflection. The static constructor starts two background
 * threads. One runs the queued actions in order. The other polls for visible forms whose type is
 * named MessageBoxForm, records their text and closes them, so a message box does not leave a test
 * stuck. Run clears shared state, queues the test, waits for it and rethrows its failure on the
 * runner's thread. Pump, ShowMain and Said call DoEvents, which handles messages for the calling
 * thread, so inside Run they drive the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServerWatcher.Tests
{
    /// <summary>
    /// 所有窗体都在同一个界面线程上创建和操作；消息框由后台线程记下内容后关闭
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Only the UI thread consumes this queue, and each action finishes before the next one
        /// starts, so tests queued by Run never overlap.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        /// <summary>
        /// Written by the polling thread and read by tests, so every access locks this list.
        /// </summary>
        private static readonly List<string> messages = new List<string>();
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static Ui()
        {
            Thread ui = new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty and never completes, so
                // this loop lasts for the whole process.
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // Must be set before Start, because the apartment cannot change once the thread is
            // running.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // This runs on its own thread because a modal box blocks the UI thread until it is
            // closed.
            Thread catcher = new Thread(CloseMessageBoxes);
            catcher.IsBackground = true;
            catcher.Start();
        }

        private static void CloseMessageBoxes()
        {
            // A box can still be visible on the next 50 ms poll, so this set stops its text being
            // recorded twice.
            HashSet<Form> seen = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(50);
                try
                {
                    // ToList takes a snapshot so forms can open or close during the loop, and an
                    // InvalidOperationException raised while copying is ignored until the next
                    // poll.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.GetType().Name == "MessageBoxForm" && form.Visible && seen.Add(form))
                        {
                            lock (messages)
                            {
                                messages.Add((string)Field(form, "msgbox_text"));
                            }
                            // Posts Close to the thread that owns the form and does not wait for
                            // it to finish.
                            form.BeginInvoke(new Action(form.Close));
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// 在界面线程上运行测试；先取消以前的窗体对查杀事件的订阅
        /// </summary>
        public static void Run(Action test)
        {
            // Nulls these static fields so handlers left by forms from earlier tests do not fire
            // during this one.
            foreach (string name in new[] { "Killing", "KillingFund", "BeginKilling", "KillingDone" })
            {
                typeof(JSCom).GetField(name, Members).SetValue(null, null);
            }
            lock (messages)
            {
                messages.Clear();
            }
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try
                {
                    test();
                }
                catch (Exception exp)
                {
                    error = ExceptionDispatchInfo.Capture(exp);
                }
                // Set after the catch, so the waiter is released whether or not the test throws.
                done.Set();
            });
            // If a test runs past two minutes, this assertion fails while the action keeps running
            // and holds up the queue.
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "测试超时");
            // ExceptionDispatchInfo keeps the original stack trace, and this rethrows only when
            // the test failed.
            error?.Throw();
        }

        /// <summary>
        /// 处理窗体消息，直到条件成立或超时
        /// </summary>
        public static bool Pump(Func<bool> until, double seconds = 15)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, so a condition that is already true
            // returns true at once, and Pump(() => false, 1) just handles messages for about a
            // second.
            while (!until())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static bool Said(string text, double seconds = 15)
        {
            return Pump(() => Messages.Any(m => m.Contains(text)), seconds);
        }

        public static List<string> Messages
        {
            get
            {
                lock (messages)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while the
                    // polling thread adds to it.
                    return messages.ToList();
                }
            }
        }

        public static Main ShowMain()
        {
            Main main = new Main();
            main.Show();
            Application.DoEvents();
            return main;
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)Field(owner, name);
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, Members).GetValue(owner);
        }

        /// <summary>
        /// 调用控件受保护的 On 方法，如 OnClick，引发它的事件
        /// </summary>
        public static void Raise(object target, string method, EventArgs e)
        {
            // Chooses the overload whose one parameter type equals e's runtime type, so a
            // MouseEventArgs selects OnMouseClick(MouseEventArgs).
            target.GetType().GetMethod(method, Members, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });
        }

        public static void Click(Control control)
        {
            Raise(control, "OnClick", EventArgs.Empty);
        }

        public static void ClickMenu(ToolStrip menu, string text)
        {
            ToolStripItem item = menu.Items.Cast<ToolStripItem>().First(i => i.Text == text);
            // The point 5 pixels inside the item's top-left corner falls within that item's
            // bounds.
            Raise(menu, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, item.Bounds.X + 5, item.Bounds.Y + 5, 0));
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call creates a new empty
            // folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sw-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string Write(string folder, string name, string content)
        {
            string path = Path.Combine(folder, name);
            // Creates any subfolders given in name, for example "sub/clean.php".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public static string TodayLog(string folder)
        {
            string path = JSCom.RootPath + folder + "/" + JSCom.NowTime("yyyyMMdd") + ".log";
            // Returns an empty string when no log exists for today, so Contains assertions fail
            // instead of throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// 退出程序会结束进程，所以在子进程中运行：mono ServerWatcher.Tests.exe 方式
        /// </summary>
        public static int Main(string[] args)
        {
            Main main = ShowMain();
            JSCom.ClosingToNotify = false;
            // "menu" clicks the exit item of the first main menu, "tray" opens the tray menu and
            // clicks its exit item, and any other argument only closes the form.
            if (args[0] == "menu")
            {
                ToolStripMenuItem file = (ToolStripMenuItem)main.MainMenuStrip.Items[0];
                file.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "退出(&X)").PerformClick();
            }
            else if (args[0] == "tray")
            {
                ContextMenuStrip tray = Log.notify.ContextMenuStrip;
                tray.Show(0, 0);
                ClickMenu(tray, "退出");
            }
            else
            {
                main.Close();
            }
            // Returning 3 means the chosen path let the process keep running.
            return 3;
        }
    }
}
