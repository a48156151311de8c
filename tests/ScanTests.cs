/*
 * Tests of the scan tab and the scan engine. Site builds a small folder tree, and the UI tests
 * drive Main's controls by name to scan it, check and clear results, sort them and open files. The
 * rest call Features and JSCom.StartKilling directly to cover matching rules, the "*" type, the
 * size limit and Pause, Continue and Stop. Changed static settings are put back in finally blocks
 * because later tests share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ServerWatcher.Tests
{
    /// <summary>
    /// 木马查杀页：查杀、结果列表和查杀规则
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// Matches the first PHP signature, eval on $_POST, at level 高, and is 30 characters long.
        /// </summary>
        internal const string PhpShell = "<?php @eval($_POST['cmd']); ?>";
        /// <summary>
        /// Matches the ASP/ASPX execute-request signature, also level 高.
        /// </summary>
        private const string AspShell = "<% execute request(\"cmd\") %>";

        /// <summary>
        /// 两个木马在不同子目录，另有干净的 php 和含木马代码的 txt
        /// </summary>
        private static string Site()
        {
            // z.php and y.asp are shells; note.txt holds shell code but is only scanned when txt
            // or * is chosen, and clean.php is scanned without a hit.
            string site = Ui.NewFolder();
            Ui.Write(site, "a/z.php", PhpShell);
            Ui.Write(site, "b/c/y.asp", AspShell);
            Ui.Write(site, "clean.php", "<?php echo 'hello'; ?>");
            Ui.Write(site, "note.txt", PhpShell);
            return site;
        }

        /// <summary>
        /// btnClear becoming enabled is taken as the end of the scan, as the assertion message
        /// says; the result ListView is then returned.
        /// </summary>
        private static ListView Scan(Main main, string site, string fileType)
        {
            Ui.Get<TextBox>(main, "txtCheckPath").Text = site;
            Ui.Get<TextBox>(main, "txtCheckFileType").Text = fileType;
            Ui.Click(Ui.Get<Button>(main, "btnOk"));
            Assert.True(Ui.Pump(() => Ui.Get<Button>(main, "btnClear").Enabled), "查杀没有结束");
            return Ui.Get<ListView>(main, "listViewResult");
        }

        /// <summary>
        /// Text of one column per row, in the list's current display order.
        /// </summary>
        private static string[] Column(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        [Fact]
        public void Scan_ListsWebshellsOfChosenTypesOnceAndReportsCounts()
        {
            string site = Site();
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                // A second scan of the same folder must show the same two rows, not four.
                for (int round = 0; round < 2; round++)
                {
                    ListView list = Scan(main, site, "php;asp");
                    Assert.Equal(new[] { "y.asp", "z.php" }, Column(list, 0).OrderBy(n => n));
                    // Column 3 holds the danger level; both shells hit 高 entries.
                    Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.Equal("高", i.SubItems[3].Text));
                    Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.NotEmpty(i.ToolTipText));
                    // Exactly one message per scan; 3 files are counted because txt is not among
                    // the types, so note.txt is left out.
                    Assert.Equal(round + 1, Ui.Messages.Count);
                    Assert.All(Ui.Messages, m => Assert.Contains("共扫描文件：3 个，可疑文件：2个", m));
                }
            });
        }

        [Fact]
        public void Scan_RefusesMissingFolderAndEmptyFileType()
        {
            string site = Site();
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                // A missing folder and a blank type are each refused with a message, and since
                // these two are the only messages, neither click starts a scan.
                Ui.Get<TextBox>(main, "txtCheckPath").Text = site + "/none";
                Ui.Click(Ui.Get<Button>(main, "btnOk"));
                Ui.Get<TextBox>(main, "txtCheckPath").Text = site;
                Ui.Get<TextBox>(main, "txtCheckFileType").Text = " ";
                Ui.Click(Ui.Get<Button>(main, "btnOk"));
                Assert.Equal(new[] { "设置的路径不正确", "请指定要查杀的文件类型" }, Ui.Messages);
            });
        }

        [Fact]
        public void Clear_MovesOnlyCheckedFilesIntoQuarantineAndMarksThem()
        {
            string site = Site();
            string quarantine = Ui.NewFolder() + "/quarantine";
            // Saved and restored in finally because AutoRemovePath is static and shared with other
            // tests.
            string removePath = JSCom.AutoRemovePath;
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                // Set after ShowMain, since showing Main reads the ini again, as the options test
                // shows, and could replace it.
                JSCom.AutoRemovePath = quarantine;
                try
                {
                    ListView list = Scan(main, site, "php;asp");
                    // cbAll checks every row and cbUnAll unchecks every row; then only z.php is
                    // checked.
                    Ui.Click(Ui.Get<CheckBox>(main, "cbAll"));
                    Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
                    Ui.Click(Ui.Get<CheckBox>(main, "cbUnAll"));
                    Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.False(i.Checked));
                    ListViewItem php = list.Items.Cast<ListViewItem>().First(i => i.Text == "z.php");
                    php.Checked = true;

                    // Only the checked file is moved, its content unchanged; column 4 then reads
                    // 已清除 for it and 已记录 for the unchecked y.asp.
                    Ui.Click(Ui.Get<Button>(main, "btnClear"));
                    Assert.Equal("已清除", php.SubItems[4].Text);
                    Assert.False(File.Exists(site + "/a/z.php"));
                    string moved = Directory.GetFiles(quarantine).Single();
                    Assert.EndsWith("z.php", moved);
                    Assert.Equal(PhpShell, File.ReadAllText(moved));
                    Assert.True(File.Exists(site + "/b/c/y.asp"));
                    Assert.Equal("已记录", list.Items.Cast<ListViewItem>().First(i => i.Text == "y.asp").SubItems[4].Text);
                }
                finally
                {
                    JSCom.AutoRemovePath = removePath;
                }
            });
        }

        [Fact]
        public void ResultList_SortsByColumnOpensFolderAndShowsText()
        {
            string site = Site();
            // A shell script named explorer.exe, put first on PATH, records its arguments, so
            // opening the folder can be checked without a real file manager.
            string fakeBin = Ui.NewFolder();
            string explorerArgs = fakeBin + "/args";
            Ui.Write(fakeBin, "explorer.exe", "#!/bin/sh\necho \"$*\" > " + explorerArgs + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + fakeBin + "/explorer.exe").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", fakeBin + ":" + path);
            try
            {
                Ui.Run(() =>
                {
                    Main main = Ui.ShowMain();
                    ListView list = Scan(main, site, "php;asp");
                    // Column 0 sorts by name; column 1 sorts by path, where /a/z.php comes before
                    // /b/c/y.asp because a precedes b.
                    Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
                    Assert.Equal(new[] { "y.asp", "z.php" }, Column(list, 0));
                    Ui.Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
                    Assert.Equal(new[] { "z.php", "y.asp" }, Column(list, 0));
                    // Processes pending messages so row bounds are laid out before they are used
                    // for clicks.
                    Application.DoEvents();

                    System.Drawing.Rectangle row = list.Items[1].Bounds;
                    // Double-clicking the second row, y.asp after the path sort, opens a Notepad
                    // form holding the file's text.
                    Ui.Raise(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, row.X + 5, row.Y + 3, 0));
                    Assert.Equal(AspShell, Ui.Get<RichTextBox>(Application.OpenForms.OfType<Notepad>().Last(), "richTextBoxNotepad").Text);

                    Ui.Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, row.X + 5, row.Y + 3, 0));
                    ContextMenuStrip menu = list.ContextMenuStrip;
                    menu.Show(list, row.Location);
                    Ui.ClickMenu(menu, "打开所在文件夹");
                    // The script runs in its own process, so the check is on the args file
                    // becoming non-empty.
                    Assert.True(Ui.Pump(() => File.Exists(explorerArgs) && File.ReadAllText(explorerArgs).Trim() != ""));
                    // The expected argument is "/select," followed by the full path, the form
                    // Explorer.Open uses to select a file.
                    Assert.Equal("/select," + site + "/b/c/y.asp", File.ReadAllText(explorerArgs).Trim());

                    // Viewing file content from the menu must open one more Notepad with the same
                    // text.
                    int notepads = Application.OpenForms.OfType<Notepad>().Count();
                    Ui.ClickMenu(menu, "查看文件内容");
                    menu.Close();
                    Assert.Equal(notepads + 1, Application.OpenForms.OfType<Notepad>().Count());
                    Assert.Equal(AspShell, Ui.Get<RichTextBox>(Application.OpenForms.OfType<Notepad>().Last(), "richTextBoxNotepad").Text);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void Features_MatchWebshellsOfEachSiteTypeButNotPlainCode()
        {
            // One case per site type: JSP exec at level 高, ASPX eval on Request through
            // IgnoreCase, and PHP system on $_GET; reading input without executing it, as with
            // htmlspecialchars or Response.Write, must not match.
            Assert.Equal("高", Features.Match("<% Runtime.getRuntime().exec(request.getParameter(\"c\")); %>").Dangerous);
            Assert.True(Features.IsMatch("<%@ Page %><% eval(Request.Item[\"c\"]) %>"));
            Assert.True(Features.IsMatch("<?php system($_GET['c']); ?>"));
            Assert.False(Features.IsMatch("<?php echo htmlspecialchars($_POST['name']); ?>"));
            Assert.False(Features.IsMatch("<% Response.Write(Request.Form(\"name\")) %>"));
        }

        [Fact]
        public void StartKilling_AllTypesWithStarAndSkipsFilesOverTheSizeLimit()
        {
            string site = Site();
            // PhpShell plus 200 spaces exceeds the 100-byte limit set below, while every other
            // file in Site is shorter.
            Ui.Write(site, "big.php", PhpShell + new string(' ', 200));
            long maxFileSize = JSCom.MaxFileSize;
            List<string> found = new List<string>();
            Ui.Run(() =>
            {
                JSCom.MaxFileSize = 100;
                // Each hit is recorded as name|extension, the extension coming without its dot.
                JSCom.KillingFund += (name, path, type, dangerous, tip) => found.Add(name + "|" + type);
                try
                {
                    JSCom.StartKilling(site, "*");
                }
                finally
                {
                    JSCom.MaxFileSize = maxFileSize;
                }
            });
            // With * note.txt is found too; big.php is skipped for size yet still counted, giving
            // 5 files and 3 hits.
            Assert.Equal(new[] { "note.txt|txt", "y.asp|asp", "z.php|php" }, found.OrderBy(f => f));
            Assert.Equal(5, JSCom.PathCollection.Count);
            Assert.Contains("共扫描文件：5 个，可疑文件：3个", Ui.Messages.Single());
        }

        [Fact]
        public void StartKilling_PauseWaitsAndStopEndsEarlyWithCounts()
        {
            string site = Site();
            int whilePaused = -1;
            Ui.Run(() =>
            {
                // Pause is requested from the Killing event of the first file, which is still
                // checked; the loop then waits before the second file while a helper thread
                // records Process after 300 ms and resumes.
                JSCom.KillingEvent pause = (fullPath, msg) =>
                {
                    if (JSCom.Process == 1)
                    {
                        JSCom.Pause();
                        new Thread(() =>
                        {
                            Thread.Sleep(300);
                            whilePaused = JSCom.Process;
                            JSCom.Continue();
                        }).Start();
                    }
                };
                JSCom.Killing += pause;
                JSCom.StartKilling(site, "php;asp;txt");
                // Removed so it does not fire during the second scan.
                JSCom.Killing -= pause;
                Assert.Equal(1, whilePaused);
                // php;asp;txt selects 4 of Site's files, and all are reached after resuming.
                Assert.Equal(4, JSCom.Process);

                // Stop from the first file's event returns true because the scan is running; the
                // loop breaks before the second file, leaving Process at 1, and a later Stop
                // returns false.
                JSCom.Killing += (fullPath, msg) => Assert.True(JSCom.Stop());
                JSCom.StartKilling(site, "php;asp;txt");
                Assert.Equal(1, JSCom.Process);
                Assert.False(JSCom.Stop());
            });
            Assert.Contains("共扫描文件：1 个", Ui.Messages.Last());
        }
    }
}
