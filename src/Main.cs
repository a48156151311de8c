/*
 * Drives two features from one form: watching a folder for file events, and a one-off scan of a
 * folder for chosen file types. Starting a watch splits the configured extension list into one
 * filter per type. Each filter gets its own thread, which builds a FileSystemWatcher whose events
 * go to the log and the rich-text log box; watcherIsRun and the two collections are the state
 * WatchStop tears down. A scan runs JSCom.StartKilling on a worker thread and reports back through
 * static JSCom events, and the UI helpers marshal those calls back to the form through Invoke.
 * Closing either hides the form to the tray or exits, depending on JSCom.ClosingToNotify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ServerWatcher.Tool;
using System.IO;
using System.Threading;

namespace ServerWatcher
{
    public class Main : Form
    {
        /// <summary>
        /// Holds the result row under the last right-click, or null when that click missed every
        /// row; the result list's context menu acts on it.
        /// </summary>
        private System.Windows.Forms.ListViewItem currentActiveItem;
        private System.Windows.Forms.TabControl tabControlMain;
        private System.Windows.Forms.TabPage tabPageNormal;
        private System.Windows.Forms.TabPage tabPageResult;
        private System.Windows.Forms.TabPage tabPageCheckMM;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem toolItemFile;
        private System.Windows.Forms.ToolStripMenuItem toolItemTool;
        private System.Windows.Forms.ToolStripMenuItem toolItemOptions;
        private System.Windows.Forms.ToolStripMenuItem toolItemAbout;
        private System.Windows.Forms.ToolStripMenuItem toolItemUpgrade;
        private System.Windows.Forms.RichTextBox rtbList;
        private System.Windows.Forms.ToolStripMenuItem toolContorlWatcher;
        private System.Windows.Forms.Panel panelCheckSet;
        private System.Windows.Forms.Panel panelCheckResult;
        private System.Windows.Forms.GroupBox groupBoxCheckPanel;
        private System.Windows.Forms.Button btnBrowsePath;
        private System.Windows.Forms.TextBox txtCheckPath;
        private System.Windows.Forms.Label lblCheckPath;
        private System.Windows.Forms.TextBox txtCheckFileType;
        private System.Windows.Forms.Label lblCheckFileType;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ListView listViewResult;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnReturn;
        private System.Windows.Forms.Label lblKillingMsg;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.ProgressBar progressBarKilling;
        private System.Windows.Forms.CheckBox cbUnAll;
        private System.Windows.Forms.CheckBox cbAll;
        private System.Windows.Forms.ContextMenuStrip contextMenuForListViewResult;
        private System.Windows.Forms.NotifyIcon notifyWatcher;
        private System.Windows.Forms.ContextMenuStrip contextMenuForNotify;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItemSplit;
        private System.Windows.Forms.ToolStripMenuItem toolContorlExit;
        /// <summary>
        /// Gets one thread per filter pattern from WatchStart; WatchStop aborts each thread in it.
        /// </summary>
        public List<Thread> watcherThreadCollection = new List<Thread>();
        /// <summary>
        /// Filled from the per-filter threads under a lock on the list itself; WatchStop disables,
        /// disposes and clears every entry.
        /// </summary>
        public List<FileSystemWatcher> watcherCollection = new List<FileSystemWatcher>();
        /// <summary>
        /// Both menus toggle on this flag; WatchStop does nothing while it is false, so calling it
        /// from Exit with no watch running has no effect.
        /// </summary>
        public bool watcherIsRun = false;
        private System.ComponentModel.IContainer components = null;
        public Main()
        {
            InitializeComponent();
            // Runs after the controls exist; Main_Load fires later, when the form is first shown,
            // so whatever this sets up is in place before Main_Load reads JSCom.WatcherFileType
            // and JSCom.WatcherPath.
            Config.InitConfig();
        }


        /// <summary>
        /// 关闭窗体时判断是退出还是最小化至托盘
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Hiding and cancelling keeps the form, its watchers and the tray icon alive; the tray
            // double-click or the "打开主面板" tray item shows the form again.
            if (JSCom.ClosingToNotify)  //是最小化至托盘
            {
                this.Hide();
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
                Exit();
            }
        }

        private void Exit()
        {
            // Watchers are disabled and disposed before the process ends, so no event arrives
            // while the form is going away.
            WatchStop();
            // Hiding the tray icon first removes it from the notification area instead of leaving
            // a stale icon behind after the process ends.
            notifyWatcher.Visible = false;
            Application.ExitThread();
            Environment.Exit(0);
            Application.Exit();
        }

        #region 选项
        private void toolItemOptions_Click(object sender, EventArgs e)
        {
            // Opened modeless, and a new instance is created on every click.
            Option option=new Option();
            option.Show();
        }
        #endregion


        #region 监控

        /// <summary>
        /// 监控
        /// </summary>
        private void WatcherRun(object filter)
        {
            // Runs once per filter pattern on its own thread; the method returns once the watcher
            // is enabled, so the thread ends while the watcher stays alive through
            // watcherCollection.
            FileSystemWatcher watcher = new FileSystemWatcher();
            // 要监控的路径
            watcher.Path = JSCom.WatcherPath;
            // 设置过滤规则
            watcher.Filter = filter.ToString();

            // 是否监控子目录
            watcher.IncludeSubdirectories = JSCom.IncludeSubdirectories;

            // 添加事件处理
            if (JSCom.WatcherEvent_Changed)
            {
                // Handlers are attached only for the event kinds enabled in the options, read at
                // build time, so an option change applies from the next start.
                watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            }
            if (JSCom.WatcherEvent_Created)
            {
                watcher.Created += new FileSystemEventHandler(watcher_Created);
            }
            if (JSCom.WatcherEvent_Deleted)
            {
                watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
            }
            if (JSCom.WatcherEvent_Renamed)
            {
                watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
            }
            // LastWrite and Attributes are not in the filter, so Changed fires only for size or
            // security changes, and a write that keeps the size is not reported.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.Security;
            // 事件交给窗体线程处理，托盘气泡提示不能在线程池线程上显示
            watcher.SynchronizingObject = this;
            // The watcher is registered before it starts raising events, so WatchStop can always
            // reach it to disable and dispose it.
            // 每种文件类型各在一个线程上运行到这里，添加时加锁
            lock (watcherCollection)
            {
                watcherCollection.Add(watcher);
            }
            // Enabling comes last, after the add, so no event is raised for a watcher that
            // WatchStop could not find.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Example: WatcherFileType "asp;php" gives filter "*.asp;*.php", split into "*.asp" and
        /// "*.php", which start two threads with one pattern each. A trailing ";" would give an
        /// extra "*." pattern.
        /// </summary>
        private void WatchStart()
        {
            if (JSCom.WatcherPathSeted())
            {
                watcherIsRun = true;
                // Item 0 of the tray menu is the start/stop entry; contextMenuForNotify_MouseClick
                // dispatches on its text, so swapping it here makes the next click stop the watch.
                contextMenuForNotify.Items[0].Text = "停止监控";
                toolContorlWatcher.Text = "停止监控(&S)";
                Log.AddWatcherLog("", "开始监控（监控目录：" + JSCom.WatcherPath + "，监控类型：" + JSCom.WatcherFileType + "）");
                string filter = "*." + JSCom.WatcherFileType.Replace(";", ";*.");
                string[] types = filter.Split(';');
                foreach (string type in types)
                {
                    Thread watcherThread = new Thread(new ParameterizedThreadStart(WatcherRun));
                    watcherThreadCollection.Add(watcherThread);
                    watcherThread.Start(type);
                }
            }
            else
            {
                // Only the File menu text is reset, because watcherIsRun and the tray text were
                // not changed on this path.
                JSCom.ShowMessage("尚未设置监控目录");
                SetStop();
            }
        }


        /// <summary>
        /// 重命名后发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // SynchronizingObject is the form, so this handler and the three below run on the UI
            // thread, and RecordsToRichBoxList takes its direct branch.
            Log.AddWatcherLog("renamed：",e.FullPath);
            RecordsToRichBoxList("renamed：" + e.FullPath);
        }

        /// <summary>
        /// 删除后发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            Log.AddWatcherLog("deleted：", e.FullPath);
            RecordsToRichBoxList("deleted：" + e.FullPath);
        }

        /// <summary>
        /// 创建后发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            Log.AddWatcherLog("created：", e.FullPath);
            RecordsToRichBoxList("created：" + e.FullPath);
        }

        /// <summary>
        /// 更改后发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Log.AddWatcherLog("attribute changed：", e.FullPath);
            RecordsToRichBoxList("attribute changed：" + e.FullPath);
        }

        /// <summary>
        /// Order matters: the flag and menu texts are reset first, then each watcher stops raising
        /// events before it is disposed. The list is cleared so the next WatchStart begins empty,
        /// and the threads are aborted last.
        /// </summary>
        private void WatchStop()
        {
            if (watcherIsRun)
            {
                watcherIsRun = false;
                contextMenuForNotify.Items[0].Text = "启动监控";
                toolContorlWatcher.Text = "开始监控(&S)";
                Log.AddWatcherLog("", "停止监控");
                if (watcherCollection != null)
                {
                    foreach (FileSystemWatcher watcher in watcherCollection)
                    {
                        watcher.EnableRaisingEvents = false;
                        watcher.Dispose();
                    }
                    watcherCollection.Clear();
                }
                // 关闭并释放资源
                if (watcherThreadCollection != null)
                {
                    foreach (Thread thread in watcherThreadCollection)
                    {
                        thread.Abort();
                    }
                }
            }
        }
        #region 记录
        /// <summary>
        /// 加载监控日志
        /// </summary>
        /// <param name="msg"></param>
        private void RecordsToRichBoxList(string msg)
        {
            // An append from another thread is marshalled to the thread that owns rtbList.
            if (rtbList.InvokeRequired)
            {
                // Invoke blocks the calling thread until the append has run on the thread that
                // owns rtbList.
                AddEvent a = new AddEvent(RecordsToRichBoxList);
                rtbList.Invoke(a, new object[] { msg });
            }
            else
            {
                try
                {
                    // Any exception from the append is discarded, so writing to the box never
                    // throws back into a watcher handler.
                    rtbList.AppendText(JSCom.NowTime() + "：" + msg + "\r\n");
                }
                catch { }
            }
        }
        #endregion

        private void toolContorlWatcher_Click(object sender, EventArgs e)
        {
            // The menu item toggles on watcherIsRun, like the tray menu, so a watch started from
            // either one is stopped here.
            // WatchStart and WatchStop set the menu text themselves.
            if (watcherIsRun)
            {
                WatchStop();
            }
            else
            {
                WatchStart();
            }
        }

        /// <summary>
        /// Leaves watcherIsRun and the tray menu text alone; WatchStart reaches this only before it
        /// has changed either.
        /// </summary>
        private void SetStop()
        {
            toolContorlWatcher.Text = "开始监控(&S)";
        }
        #endregion


        #region 查杀
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_Load(object sender, EventArgs e)
        {
            // The scan fields start with the watch settings; the extension list uses the same
            // semicolon-separated form in both.
            txtCheckFileType.Text = JSCom.WatcherFileType;
            txtCheckPath.Text = JSCom.WatcherPath;

            // Columns are added here only, and Load fires once per form, so columns are never
            // doubled.
            LoadListView();
        }



        #region 开始查杀事件
        /// <summary>
        /// 开始查杀
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // Validates the inputs, switches to the result panel, resets the controls, subscribes
            // to the JSCom events, then starts the scan on a worker thread.
            string path = txtCheckPath.Text;
            if (!Directory.Exists(path))
            {
                JSCom.ShowMessage("设置的路径不正确");
                return;
            }
            // Only the type list is trimmed; the path is used as typed but must name an existing
            // directory.
            string fileType = txtCheckFileType.Text.Trim();
            if (fileType == "")
            {
                JSCom.ShowMessage("请指定要查杀的文件类型");
                return;
            }

            // Passing false hides the settings panel and shows the result panel, which occupies
            // the same area of the tab.
            ChangeKillingPanel(false);
            // An empty message and path blank the progress label.
            Write("", "");
            listViewResult.Items.Clear();
            // These controls stay disabled until JSCom_KillingDone enables them again; Stop and
            // Pause follow the opposite pattern.
            EnableSet(btnClear, false);
            EnableSet(btnReturn, false);
            EnableSet(cbAll, false);
            EnableSet(cbUnAll, false);
            EnableSet(btnStop, true);
            EnableSet(btnPause, true);
            // A zero value always passes the JSCom.Ready guard in ProgressMove, so the bar is
            // reset even before the scan is ready.
            ProgressMove(0);

            // 先取消上次查杀时的订阅，以免再次查杀时每个结果重复记录
            JSCom.Killing -= new JSCom.KillingEvent(JSCom_Killing);
            JSCom.KillingFund -= new JSCom.KillingFundEvent(JSCom_KillingFund);
            JSCom.BeginKilling -= new JSCom.KillingDoneEvent(JSCom_BeginKilling);
            JSCom.KillingDone -= new JSCom.KillingDoneEvent(JSCom_KillingDone);
            // The JSCom events are static and outlive a scan, so removing and then re-adding keeps
            // exactly one subscription per handler.
            JSCom.Killing += new JSCom.KillingEvent(JSCom_Killing);
            JSCom.KillingFund += new JSCom.KillingFundEvent(JSCom_KillingFund);
            JSCom.BeginKilling += new JSCom.KillingDoneEvent(JSCom_BeginKilling);
            JSCom.KillingDone += new JSCom.KillingDoneEvent(JSCom_KillingDone);
            System.Threading.Thread thread = new Thread(new ParameterizedThreadStart(Killing));
            // ParameterizedThreadStart takes a single object, so the path and the type list travel
            // as a two-element array that Killing unpacks.
            thread.Start(new object[] { path, fileType });
        }

        /// <summary>
        /// Uses the parameterless KillingDoneEvent delegate type; EnableSet and ProgressMove
        /// marshal to the UI thread if JSCom raises this event from the scan thread.
        /// </summary>
        private void JSCom_BeginKilling()
        {
            EnableSet(btnPause, true);
            ProgressMove(0);
        }

        /// <summary>
        /// Nonzero values are ignored until JSCom.Ready is true. On the UI thread, Maximum is reset
        /// from JSCom.PathCollection.Count on every call and the value is clamped to it: with Count
        /// 200, a value of 250 shows as 200.
        /// </summary>
        private void ProgressMove(int value)
        {
            if (!JSCom.Ready && value > 0)
            {
                return;
            }
            if (progressBarKilling.InvokeRequired)
            {
                ProgressBarEvent p = new ProgressBarEvent(ProgressMove);
                // Re-enters this method on the bar's thread; the guard above has already passed,
                // so it is not checked again with a different outcome.
                progressBarKilling.Invoke(p, value);
            }
            else
            {
                progressBarKilling.Maximum = JSCom.PathCollection.Count;
                progressBarKilling.Value = value > JSCom.PathCollection.Count ? JSCom.PathCollection.Count : value;
            }
        }

        /// <summary>
        /// 查杀完毕后触发
        /// </summary>
        private void JSCom_KillingDone()
        {
            // Enables the post-scan actions, disables Stop and Pause, and empties the progress
            // bar.
            EnableSet(btnClear, true);
            EnableSet(btnReturn, true);
            EnableSet(cbAll, true);
            EnableSet(cbUnAll, true);
            EnableSet(btnStop, false);
            EnableSet(btnPause, false);
            ProgressMove(0);
        }

        /// <summary>
        /// 设置控件是否有效
        /// </summary>
        /// <param name="ctr"></param>
        /// <param name="enabled"></param>
        private void EnableSet(Control ctr, bool enabled)
        {
            // Runs the method again on the control's own thread when called from another one; the
            // same pattern is used by Write, ListViewAdd, PauseButtonTextChange and ProgressMove.
            if (ctr.InvokeRequired)
            {
                EnableSetEvent e = new EnableSetEvent(EnableSet);
                ctr.Invoke(e, ctr, enabled);
            }
            else
            {
                ctr.Enabled = enabled;
            }
        }

        /// <summary>
        /// 查杀
        /// </summary>
        /// <param name="param"></param>
        private void Killing(object param)
        {
            // Index 0 is the scan path and index 1 the type list, as packed in btnOk_Click.
            object[] p = (object[])param;
            JSCom.StartKilling(p[0].ToString(), p[1].ToString());
        }

        /// <summary>
        /// 查杀到木马或异常文件时触发此事件记录
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <param name="fileType"></param>
        /// <param name="dangerous"></param>
        /// <param name="tip"></param>
        void JSCom_KillingFund(string fileName, string filePath, string fileType, string dangerous, string tip)
        {
            // A finding is logged before it appears in the list.
            Log.KillingAndSuspicious(filePath);
            ListViewAdd(fileName, filePath, fileType, dangerous, tip);
        }

        /// <summary>
        /// 显示查杀窗口
        /// </summary>
        /// <param name="isKilling"></param>
        private void ChangeKillingPanel(bool isKilling)
        {
            // The two panels overlap, and exactly one is visible at a time.
            panelCheckSet.Visible = isKilling;
            panelCheckResult.Visible = !isKilling;
        }

        /// <summary>
        /// 查杀文件时触发
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="msg"></param>
        void JSCom_Killing(string fullPath, string msg)
        {
            // The position comes from JSCom.Process at the time the event is handled, not from an
            // event argument.
            ProgressMove(JSCom.Process);
            Write(fullPath, msg);
        }

        private void ListViewAdd(string fileName, string filePath, string fileType, string dangerous, string tip)
        {
            if (listViewResult.InvokeRequired)
            {
                ListViewAddEvent m = new ListViewAddEvent(ListViewAdd);
                listViewResult.Invoke(m, fileName, filePath, fileType, dangerous, tip);
            }
            else
            {
                // Column order is relied on elsewhere: SubItems[1] holds the full path used by
                // double-click, clearing and the context menu, and SubItems[4] is the status
                // column that btnClear_Click rewrites.
                ListViewItem item = new ListViewItem(fileName);
                item.ToolTipText = tip;
                item.SubItems.Add(filePath);
                item.SubItems.Add(fileType);
                item.SubItems.Add(dangerous);
                item.SubItems.Add("已记录");
                listViewResult.Items.Add(item);
            }
        }

        private void LoadListView()
        {
            // Check boxes mark the rows that btnClear_Click acts on; tooltips show each item's tip
            // text.
            listViewResult.View = View.Details;
            listViewResult.CheckBoxes = true;
            listViewResult.FullRowSelect = true;
            listViewResult.ShowItemToolTips = true;
            listViewResult.AllowColumnReorder = true;  //允许用户拖动列
            listViewResult.Columns.Add("文件名", 200);
            listViewResult.Columns.Add("完整路径", 366);
            listViewResult.Columns.Add("文件格式", 60);
            listViewResult.Columns.Add("危险等级", 60, HorizontalAlignment.Center);
            listViewResult.Columns.Add("处理结果", 60, HorizontalAlignment.Center);
        }

        #endregion

        #region 查杀结果列表事件
        /// <summary>
        /// 双击左键查看文件内容或打开目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewResult_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The full path is read from column 1: a file opens in the Notepad form, a
                // directory opens in the file browser, and anything else gives a message.
                ListViewItem item = listViewResult.GetItemAt(e.X, e.Y);
                string fullPath = item.SubItems[1].Text;

                if (File.Exists(fullPath))
                {
                    Notepad notepad = new Notepad(item);
                    notepad.Show();
                }
                else if (Directory.Exists(fullPath))
                {
                    Explorer.Open(fullPath);
                }
                else
                {
                    JSCom.ShowMessage("文件不存在或已被删除");
                }
            }
        }

        /// <summary>
        /// 清除木马程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, EventArgs e)
        {
            // Moves each checked, still-existing file into JSCom.AutoRemovePath under a flattened
            // name; a missing quarantine folder is created first.
            if (listViewResult.CheckedItems.Count == 0)
            {
                return;
            }
            if (!Directory.Exists(JSCom.AutoRemovePath))
            {
                Directory.CreateDirectory(JSCom.AutoRemovePath);
            }
            foreach (ListViewItem item in listViewResult.CheckedItems)
            {
                string fullPath = item.SubItems[1].Text;

                // Checked rows whose file no longer exists are skipped without any status change.
                if (File.Exists(fullPath))
                {
                    try
                    {
                        File.Move(fullPath, JSCom.AutoRemovePath + JSCom.NowTime("yyyyMMddHHmmss") + "@-" + fullPath.Replace(":", "@@").Replace("\\", "@_").Replace("/", "@_"));
                        Log.KillingAndSuspicious(fullPath);
                        item.SubItems[4].ForeColor = System.Drawing.Color.Red;
                        item.SubItems[4].Text = "已清除";
                    }
                    catch (Exception err)
                    {
                        // A failed move marks only this row and logs the error; the loop goes on
                        // with the next checked row.
                        item.SubItems[4].Text = "删除失败";
                        Log.AddException("查杀文件时，手动隔离失败，文件路径：" + fullPath + "，异常消息：" + err.Message);
                    }
                }
            }            
        }

        /// <summary>
        /// 列表的每一列都允许点击来排序
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewResult_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Assigning a new comparer for the clicked column index makes the list sort itself
            // again at once.
            listViewResult.ListViewItemSorter = new ListViewEx.ListViewItemComparer(e.Column);
        }
        #endregion

        #region 界面更新
        /// <summary>
        /// 更改当前正在查杀的信息
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="msg"></param>
        private void Write(string fullPath, string msg)
        {
            if (lblKillingMsg.InvokeRequired)
            {
                WriteEvent w = new WriteEvent(Write);
                lblKillingMsg.Invoke(w, fullPath, msg);
            }
            else
            {
                // The label shows the message followed by the path, so Write("", "") empties it.
                lblKillingMsg.Text = msg + fullPath;
            }
        }

        /// <summary>
        /// 批量选择时触发此事件,互选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbUnAll_Click(object sender, EventArgs e)
        {
            // Inverts each row independently; the checkbox's own checked state plays no part.
            foreach (ListViewItem listItem in listViewResult.Items)
            {
                listItem.Checked = !listItem.Checked;
            }
        }

        /// <summary>
        /// 批量选择时触发此事件,全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem listItem in listViewResult.Items)
            {
                // Click is raised after the checkbox has toggled, so every row takes the box's new
                // state.
                listItem.Checked = cbAll.Checked;
            }
        }
        #endregion

        #region 按钮控制
        /// <summary>
        /// 选择查杀文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBrowsePath_Click(object sender, EventArgs e)
        {
            // The dialog is disposed after use; a cancelled dialog leaves the path box unchanged.
            using (FolderBrowserDialog folder = new FolderBrowserDialog())
            {
                DialogResult result = folder.ShowDialog();
                if (result == DialogResult.OK)
                {
                    txtCheckPath.Text = folder.SelectedPath;
                }
            }
        }

        /// <summary>
        /// 查杀中返回查杀设置页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReturn_Click(object sender, EventArgs e)
        {
            // Only swaps the panels; the results stay in the list until the next scan clears them.
            ChangeKillingPanel(true);
        }

        /// <summary>
        /// 停止查杀。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStop_Click(object sender, EventArgs e)
        {
            // If JSCom.Stop returns false, Stop and Pause stay enabled.
            if (JSCom.Stop())
            {
                EnableSet(btnStop, false);
                EnableSet(btnPause, false);
            }
        }

        /// <summary>
        /// 暂停或继续查杀
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, EventArgs e)
        {
            // In any state other than Pause or Run the click does nothing; the caption is set
            // before the state change is requested.
            if (JSCom.CurrentState == JSCom.KillingState.Pause)
            {
                PauseButtonTextChange("暂   停");
                JSCom.Continue();
            }
            else if (JSCom.CurrentState == JSCom.KillingState.Run)
            {
                PauseButtonTextChange("继   续");
                JSCom.Pause();
            }
        }

        private void PauseButtonTextChange(string text)
        {
            if (btnPause.InvokeRequired)
            {
                PauseButtonTextChangeEvent p = new PauseButtonTextChangeEvent(PauseButtonTextChange);
                btnPause.Invoke(p, text);
            }
            else
            {
                btnPause.Text = text;
            }
        }

        #endregion
        #endregion

        #region 委托事件
        /// <summary>
        /// Each delegate matches the signature of the method that passes itself to Invoke.
        /// </summary>
        private delegate void WriteEvent(string fullPath, string msg);
        /// <summary>
        /// 添加文件触发
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <param name="fileType"></param>
        /// <param name="dangerous"></param>
        /// <param name="tip"></param>
        private delegate void ListViewAddEvent(string fileName, string filePath, string fileType, string dangerous, string tip);

        private delegate void EnableSetEvent(Control ctr, bool enabled);
        private delegate void PauseButtonTextChangeEvent(string text);
        private delegate void ProgressBarEvent(int value);

        #region 记录
        private delegate void AddEvent(string msg);
        #endregion

        #endregion

        private void toolContorlExit_Click(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// The components container owns the tray icon and both context menus created with it, so
        /// they are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Menu items are added as plain text, and the click handlers dispatch on that text, so
        /// renaming an item needs the matching string changed there too. The window is fixed at
        /// 800x500 by equal minimum and maximum sizes, and the tray icon is handed to Log at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.tabPageCheckMM = new System.Windows.Forms.TabPage();
            this.panelCheckSet = new System.Windows.Forms.Panel();
            this.groupBoxCheckPanel = new System.Windows.Forms.GroupBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.txtCheckFileType = new System.Windows.Forms.TextBox();
            this.lblCheckFileType = new System.Windows.Forms.Label();
            this.btnBrowsePath = new System.Windows.Forms.Button();
            this.txtCheckPath = new System.Windows.Forms.TextBox();
            this.lblCheckPath = new System.Windows.Forms.Label();
            this.panelCheckResult = new System.Windows.Forms.Panel();
            this.cbUnAll = new System.Windows.Forms.CheckBox();
            this.cbAll = new System.Windows.Forms.CheckBox();
            this.progressBarKilling = new System.Windows.Forms.ProgressBar();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnReturn = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.listViewResult = new System.Windows.Forms.ListView();
            this.contextMenuForListViewResult = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblKillingMsg = new System.Windows.Forms.Label();
            this.tabPageNormal = new System.Windows.Forms.TabPage();
            this.tabPageResult = new System.Windows.Forms.TabPage();
            this.rtbList = new System.Windows.Forms.RichTextBox();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.toolItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolContorlWatcher = new System.Windows.Forms.ToolStripMenuItem();
            this.toolItemTool = new System.Windows.Forms.ToolStripMenuItem();
            this.toolItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.toolItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolItemUpgrade = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyWatcher = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuForNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemSplit = new System.Windows.Forms.ToolStripSeparator();
            this.toolContorlExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControlMain.SuspendLayout();
            this.tabPageCheckMM.SuspendLayout();
            this.panelCheckSet.SuspendLayout();
            this.groupBoxCheckPanel.SuspendLayout();
            this.panelCheckResult.SuspendLayout();
            this.tabPageResult.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControlMain
            // 
            this.tabControlMain.Controls.Add(this.tabPageCheckMM);
            this.tabControlMain.Controls.Add(this.tabPageResult);
            this.tabControlMain.Location = new System.Drawing.Point(3, 29);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(791, 435);
            this.tabControlMain.TabIndex = 0;
            // 
            // tabPageCheckMM
            // 
            this.tabPageCheckMM.Controls.Add(this.panelCheckSet);
            this.tabPageCheckMM.Controls.Add(this.panelCheckResult);
            this.tabPageCheckMM.Location = new System.Drawing.Point(4, 21);
            this.tabPageCheckMM.Name = "tabPageCheckMM";
            this.tabPageCheckMM.Size = new System.Drawing.Size(783, 410);
            this.tabPageCheckMM.TabIndex = 2;
            this.tabPageCheckMM.Text = "木马查杀";
            this.tabPageCheckMM.UseVisualStyleBackColor = true;
            // 
            // panelCheckSet
            // 
            this.panelCheckSet.Controls.Add(this.groupBoxCheckPanel);
            this.panelCheckSet.Location = new System.Drawing.Point(3, 3);
            this.panelCheckSet.Name = "panelCheckSet";
            this.panelCheckSet.Size = new System.Drawing.Size(774, 403);
            this.panelCheckSet.TabIndex = 0;
            // 
            // groupBoxCheckPanel
            // 
            this.groupBoxCheckPanel.Controls.Add(this.btnOk);
            this.groupBoxCheckPanel.Controls.Add(this.txtCheckFileType);
            this.groupBoxCheckPanel.Controls.Add(this.lblCheckFileType);
            this.groupBoxCheckPanel.Controls.Add(this.btnBrowsePath);
            this.groupBoxCheckPanel.Controls.Add(this.txtCheckPath);
            this.groupBoxCheckPanel.Controls.Add(this.lblCheckPath);
            this.groupBoxCheckPanel.Location = new System.Drawing.Point(35, 37);
            this.groupBoxCheckPanel.Name = "groupBoxCheckPanel";
            this.groupBoxCheckPanel.Size = new System.Drawing.Size(657, 309);
            this.groupBoxCheckPanel.TabIndex = 2;
            this.groupBoxCheckPanel.TabStop = false;
            this.groupBoxCheckPanel.Text = "查杀设置";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(254, 210);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(151, 55);
            this.btnOk.TabIndex = 10;
            this.btnOk.Text = "开  始  查  杀";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // txtCheckFileType
            // 
            this.txtCheckFileType.Location = new System.Drawing.Point(133, 111);
            this.txtCheckFileType.Name = "txtCheckFileType";
            this.txtCheckFileType.Size = new System.Drawing.Size(360, 21);
            this.txtCheckFileType.TabIndex = 9;
            // 
            // lblCheckFileType
            // 
            this.lblCheckFileType.AutoSize = true;
            this.lblCheckFileType.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblCheckFileType.Location = new System.Drawing.Point(64, 116);
            this.lblCheckFileType.Name = "lblCheckFileType";
            this.lblCheckFileType.Size = new System.Drawing.Size(65, 12);
            this.lblCheckFileType.TabIndex = 8;
            this.lblCheckFileType.Text = "文件类型：";
            // 
            // btnBrowsePath
            // 
            this.btnBrowsePath.Location = new System.Drawing.Point(503, 67);
            this.btnBrowsePath.Name = "btnBrowsePath";
            this.btnBrowsePath.Size = new System.Drawing.Size(75, 23);
            this.btnBrowsePath.TabIndex = 7;
            this.btnBrowsePath.Text = "选择目录";
            this.btnBrowsePath.UseVisualStyleBackColor = true;
            this.btnBrowsePath.Click += new System.EventHandler(this.btnBrowsePath_Click);
            // 
            // txtCheckPath
            // 
            this.txtCheckPath.Location = new System.Drawing.Point(133, 69);
            this.txtCheckPath.Name = "txtCheckPath";
            this.txtCheckPath.Size = new System.Drawing.Size(360, 21);
            this.txtCheckPath.TabIndex = 6;
            // 
            // lblCheckPath
            // 
            this.lblCheckPath.AutoSize = true;
            this.lblCheckPath.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblCheckPath.Location = new System.Drawing.Point(64, 74);
            this.lblCheckPath.Name = "lblCheckPath";
            this.lblCheckPath.Size = new System.Drawing.Size(65, 12);
            this.lblCheckPath.TabIndex = 5;
            this.lblCheckPath.Text = "查杀目录：";
            // 
            // panelCheckResult
            // 
            this.panelCheckResult.Controls.Add(this.cbUnAll);
            this.panelCheckResult.Controls.Add(this.cbAll);
            this.panelCheckResult.Controls.Add(this.progressBarKilling);
            this.panelCheckResult.Controls.Add(this.btnClear);
            this.panelCheckResult.Controls.Add(this.btnReturn);
            this.panelCheckResult.Controls.Add(this.btnStop);
            this.panelCheckResult.Controls.Add(this.btnPause);
            this.panelCheckResult.Controls.Add(this.listViewResult);
            this.panelCheckResult.Controls.Add(this.lblKillingMsg);
            this.panelCheckResult.Location = new System.Drawing.Point(0, 0);
            this.panelCheckResult.Name = "panelCheckResult";
            this.panelCheckResult.Size = new System.Drawing.Size(774, 403);
            this.panelCheckResult.TabIndex = 1;
            this.panelCheckResult.Visible = false;
            // 
            // cbUnAll
            // 
            this.cbUnAll.AutoSize = true;
            this.cbUnAll.Location = new System.Drawing.Point(53, 382);
            this.cbUnAll.Name = "cbUnAll";
            this.cbUnAll.Size = new System.Drawing.Size(48, 16);
            this.cbUnAll.TabIndex = 4;
            this.cbUnAll.Text = "反选";
            this.cbUnAll.UseVisualStyleBackColor = true;
            this.cbUnAll.Click += new System.EventHandler(this.cbUnAll_Click);
            // 
            // cbAll
            // 
            this.cbAll.AutoSize = true;
            this.cbAll.Location = new System.Drawing.Point(5, 382);
            this.cbAll.Name = "cbAll";
            this.cbAll.Size = new System.Drawing.Size(48, 16);
            this.cbAll.TabIndex = 3;
            this.cbAll.Text = "全选";
            this.cbAll.UseVisualStyleBackColor = true;
            this.cbAll.Click += new System.EventHandler(this.cbAll_Click);
            // 
            // progressBarKilling
            // 
            this.progressBarKilling.Location = new System.Drawing.Point(342, 377);
            this.progressBarKilling.Name = "progressBarKilling";
            this.progressBarKilling.Size = new System.Drawing.Size(336, 23);
            this.progressBarKilling.TabIndex = 3;
            // 
            // btnClear
            // 
            this.btnClear.Enabled = false;
            this.btnClear.Location = new System.Drawing.Point(100, 375);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(75, 26);
            this.btnClear.TabIndex = 1;
            this.btnClear.Text = "清除木马";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnReturn
            // 
            this.btnReturn.Location = new System.Drawing.Point(688, 375);
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.Size = new System.Drawing.Size(75, 26);
            this.btnReturn.TabIndex = 1;
            this.btnReturn.Text = "返   回";
            this.btnReturn.UseVisualStyleBackColor = true;
            this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(256, 375);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 26);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "停   止";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnPause
            // 
            this.btnPause.Location = new System.Drawing.Point(178, 375);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(75, 26);
            this.btnPause.TabIndex = 3;
            this.btnPause.Text = "暂   停";
            this.btnPause.UseVisualStyleBackColor = true;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // listViewResult
            // 
            this.listViewResult.ContextMenuStrip = this.contextMenuForListViewResult;
            this.listViewResult.Location = new System.Drawing.Point(4, 28);
            this.listViewResult.Name = "listViewResult";
            this.listViewResult.Size = new System.Drawing.Size(767, 340);
            this.listViewResult.TabIndex = 0;
            this.listViewResult.UseCompatibleStateImageBehavior = false;
            this.listViewResult.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewResult_MouseDoubleClick);
            this.listViewResult.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewResult_ColumnClick);
            this.listViewResult.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listViewResult_MouseClick);
            // 
            // contextMenuForListViewResult
            // 
            this.contextMenuForListViewResult.Name = "contextMenuForListViewResult";
            this.contextMenuForListViewResult.Size = new System.Drawing.Size(155, 26);
            this.contextMenuForListViewResult.Items.Add("打开所在文件夹");
            this.contextMenuForListViewResult.Items.Add("查看文件内容");

            this.contextMenuForListViewResult.MouseClick += new MouseEventHandler(contextMenuForListViewResult_MouseClick);
            // 
            // lblKillingMsg
            // 
            this.lblKillingMsg.AutoSize = true;
            this.lblKillingMsg.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblKillingMsg.ForeColor = System.Drawing.Color.Green;
            this.lblKillingMsg.Location = new System.Drawing.Point(4, 12);
            this.lblKillingMsg.Name = "lblKillingMsg";
            this.lblKillingMsg.Size = new System.Drawing.Size(89, 12);
            this.lblKillingMsg.TabIndex = 8;
            this.lblKillingMsg.Text = "当前查杀位置：";
            // 
            // tabPageNormal
            // 
            this.tabPageNormal.Location = new System.Drawing.Point(4, 21);
            this.tabPageNormal.Name = "tabPageNormal";
            this.tabPageNormal.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageNormal.Size = new System.Drawing.Size(783, 410);
            this.tabPageNormal.TabIndex = 0;
            this.tabPageNormal.Text = "监控设置";
            this.tabPageNormal.UseVisualStyleBackColor = true;
            // 
            // tabPageResult
            // 
            this.tabPageResult.Controls.Add(this.rtbList);
            this.tabPageResult.Location = new System.Drawing.Point(4, 21);
            this.tabPageResult.Name = "tabPageResult";
            this.tabPageResult.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageResult.Size = new System.Drawing.Size(783, 410);
            this.tabPageResult.TabIndex = 1;
            this.tabPageResult.Text = "监控日志";
            this.tabPageResult.UseVisualStyleBackColor = true;
            // 
            // rtbList
            // 
            this.rtbList.Location = new System.Drawing.Point(3, 2);
            this.rtbList.Name = "rtbList";
            this.rtbList.Size = new System.Drawing.Size(773, 407);
            this.rtbList.TabIndex = 0;
            this.rtbList.Text = "";
            // 
            // menuStripMain
            // 
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolItemFile,
            this.toolItemTool});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Size = new System.Drawing.Size(792, 24);
            this.menuStripMain.TabIndex = 1;
            this.menuStripMain.Text = "menuStripMain";
            // 
            // toolItemFile
            // 
            this.toolItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolContorlWatcher,
            this.toolStripMenuItemSplit,
            this.toolContorlExit});
            this.toolItemFile.Name = "toolItemFile";
            this.toolItemFile.Size = new System.Drawing.Size(59, 20);
            this.toolItemFile.Text = "文件(&F)";
            // 
            // toolContorlWatcher
            // 
            this.toolContorlWatcher.Name = "toolContorlWatcher";
            this.toolContorlWatcher.Size = new System.Drawing.Size(152, 22);
            this.toolContorlWatcher.Text = "开始监控(&S)";
            this.toolContorlWatcher.Click += new System.EventHandler(this.toolContorlWatcher_Click);
            // 
            // toolItemTool
            // 
            this.toolItemTool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolItemOptions,
            this.toolItemAbout, 
            this.toolItemUpgrade});
            this.toolItemTool.Name = "toolItemTool";
            this.toolItemTool.Size = new System.Drawing.Size(59, 20);
            this.toolItemTool.Text = "工具(&T)";
            // 
            // toolItemOptions
            // 
            this.toolItemOptions.Name = "toolItemOptions";
            this.toolItemOptions.Size = new System.Drawing.Size(112, 22);
            this.toolItemOptions.Text = "选项(&O)";
            this.toolItemOptions.Click += new System.EventHandler(this.toolItemOptions_Click);
            // 
            // toolItemUpgrade
            // 
            this.toolItemUpgrade.Name = "toolItemUpgrade";
            this.toolItemUpgrade.Size = new System.Drawing.Size(112, 22);
            this.toolItemUpgrade.Text = "检查更新(&K)";
            this.toolItemUpgrade.Click += new EventHandler(toolItemUpgrade_Click);
            // 
            // toolItemAbout
            // 
            this.toolItemAbout.Name = "toolItemAbout";
            this.toolItemAbout.Size = new System.Drawing.Size(112, 22);
            this.toolItemAbout.Text = "关于(&A)";
            this.toolItemAbout.Click += new EventHandler(toolItemAbout_Click);
            // 
            // notifyWatcher
            //
            notifyWatcher.ContextMenuStrip = this.contextMenuForNotify;
            notifyWatcher.Text = "服务器木马监控";
            notifyWatcher.Visible = true;
            notifyWatcher.Icon = JSCom.DefaultIcon;
            notifyWatcher.DoubleClick += new EventHandler(notifyWatcher_DoubleClick);
            // 
            // contextMenuForNotify
            //
            this.contextMenuForNotify.Name = "contextMenuForNotify";
            this.contextMenuForNotify.Size = new System.Drawing.Size(131, 60);
            this.contextMenuForNotify.Items.Add("启动监控");
            this.contextMenuForNotify.Items.Add("-");
            this.contextMenuForNotify.Items.Add("打开主面板");
            this.contextMenuForNotify.Items.Add("-");
            this.contextMenuForNotify.Items.Add("退出");
            this.contextMenuForNotify.MouseClick += new MouseEventHandler(contextMenuForNotify_MouseClick);
            // 
            // toolStripMenuItemSplit
            // 
            this.toolStripMenuItemSplit.Name = "toolStripMenuItemSplit";
            this.toolStripMenuItemSplit.Size = new System.Drawing.Size(149, 6);
            // 
            // toolContorlExit
            // 
            this.toolContorlExit.Name = "toolContorlExit";
            this.toolContorlExit.Size = new System.Drawing.Size(152, 22);
            this.toolContorlExit.Text = "退出(&X)";
            this.toolContorlExit.Click += new System.EventHandler(this.toolContorlExit_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 473);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.menuStripMain);
            this.MainMenuStrip = this.menuStripMain;
            this.MaximumSize = new System.Drawing.Size(800, 500);
            this.MinimumSize = new System.Drawing.Size(800, 500);
            this.Name = "Main";
            this.Text = "服务器文件监控软件";
            this.Load += new System.EventHandler(this.Main_Load);
            
            this.tabControlMain.ResumeLayout(false);
            this.tabPageCheckMM.ResumeLayout(false);
            this.panelCheckSet.ResumeLayout(false);
            this.groupBoxCheckPanel.ResumeLayout(false);
            this.groupBoxCheckPanel.PerformLayout();
            this.panelCheckResult.ResumeLayout(false);
            this.panelCheckResult.PerformLayout();
            this.tabPageResult.ResumeLayout(false);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.Icon = JSCom.DefaultIcon;
            Log.notify = notifyWatcher;
        }



        void toolItemUpgrade_Click(object sender, EventArgs e)
        {
            // The path is joined to JSCom.RootPath by concatenation, and the executable is started
            // with no arguments.
            string upgrade = JSCom.RootPath + "Upgrade.exe";
            if (!File.Exists(upgrade))
            {
                JSCom.ShowMessage("升级程序文件未找到");
            }
            else Explorer.Exec(upgrade, null);
        }


        void listViewResult_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Only a right-click updates the row; over empty space it stores null, and the
                // context menu then does nothing.
                currentActiveItem = listViewResult.GetItemAt(e.X, e.Y);
            }
        }


        void contextMenuForNotify_MouseClick(object sender, MouseEventArgs e)
        {
            // The entries are matched by text; item 0 reads "启动监控" or "停止监控" according to
            // WatchStart and WatchStop, and the "-" separators match no case.
            ToolStripItem item = contextMenuForNotify.GetItemAt(e.X, e.Y);
            // 点在菜单边框等没有菜单项的地方时 item 为 null，什么也不做
            string menu = item?.Text;
            switch (menu)
            {
                case "启动监控":
                    WatchStart();
                    break;
                case "停止监控":
                    WatchStop();
                    break;
                case "打开主面板":
                    // Setting Normal also restores the window if it was minimized before it was
                    // hidden.
                    this.Show();
                    this.WindowState = FormWindowState.Normal;
                    break;
                case "退出":
                    Exit();
                    break;
            }
        }

        void notifyWatcher_DoubleClick(object sender, EventArgs e)
        {
            // Shows the form without changing WindowState, unlike the "打开主面板" tray item.
            this.Show();
        }

        void toolItemAbout_Click(object sender, EventArgs e)
        {
            // Opened modeless, and a new instance is created on every click.
            About about = new About();
            about.Show();
        }

        void contextMenuForListViewResult_MouseClick(object sender, MouseEventArgs e)
        {
            // Acts on currentActiveItem from the last right-click on the list; with no row under
            // that click, neither entry does anything.
            if (e.Button == MouseButtons.Left)
            {
                ToolStripItem item = contextMenuForListViewResult.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    string menu = item.Text;
                    if (currentActiveItem != null)
                    {
                        string fullPath = currentActiveItem.SubItems[1].Text;
                        if (menu == "打开所在文件夹")
                        {
                            // "/select," followed by the path is the explorer.exe switch that
                            // opens the containing folder with the entry selected.
                            Explorer.Open("/select," + fullPath);
                        }
                        else if (menu == "查看文件内容")
                        {
                            Notepad notepad = new Notepad(currentActiveItem);
                            notepad.Show();
                        }
                    }
                }
            }
        }
    }
}
