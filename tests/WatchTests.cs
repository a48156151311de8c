/*
 * Tests live folder monitoring and the handling of suspicious files. Each test writes files into
 * new temporary folders, then checks the main form's log box, the dated log files and the
 * quarantine folder. Settings sets the static JSCom switches that choose whether a suspicious file
 * is deleted, moved or only logged. The tests save AutoRemovePath first and restore the settings
 * afterwards, because the next test sees the same static values. Tests that show the main form run
 * inside Ui.Run, and others call Log.AddWatcherLog directly.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServerWatcher.Tests
{
    /// <summary>
    /// 实时监控与可疑文件的处理
    /// </summary>
    public class WatchTests
    {
        /// <summary>
        /// Reuses the shell sample from ScanTests, so the same content counts as suspicious in both
        /// test classes.
        /// </summary>
        private const string PhpShell = ScanTests.PhpShell;

        private static ToolStripItem WatchMenu(Main main)
        {
            // The first item of the first top-level menu, whose text switches between start and
            // stop.
            return ((ToolStripMenuItem)main.MainMenuStrip.Items[0]).DropDownItems[0];
        }

        private static void Settings(bool autoKill, bool autoRemove, string removePath)
        {
            JSCom.AutoKill = autoKill;
            JSCom.AutoRemove = autoRemove;
            JSCom.AutoRemovePath = removePath;
        }

        [Fact]
        public void Monitor_LogsChosenTypesQuarantinesWebshellsUntilStopped()
        {
            string site = Ui.NewFolder();
            Directory.CreateDirectory(site + "/sub");
            string quarantine = Ui.NewFolder();
            string removePath = JSCom.AutoRemovePath;
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                JSCom.WatcherPath = site;
                // "php;asp" should give two watchers with the filters *.asp and *.php, which the
                // next two assertions check.
                JSCom.WatcherFileType = "php;asp";
                JSCom.WatcherEvent_Created = true;
                JSCom.WatcherEvent_Changed = true;
                Settings(false, true, quarantine);
                try
                {
                    WatchMenu(main).PerformClick();
                    Assert.True(Ui.Pump(() => main.watcherCollection.Count(w => w.EnableRaisingEvents) == 2));
                    // Sorting makes the comparison independent of the order in which the watchers
                    // were created.
                    Assert.Equal(new[] { "*.asp", "*.php" }, main.watcherCollection.Select(w => w.Filter).OrderBy(f => f));
                    // 监控子目录要稍后才生效
                    Ui.Pump(() => false, 1);
                    // Placed in a subfolder to prove that subdirectories are watched.
                    string clean = Ui.Write(site, "sub/clean.php", "<?php echo 'hello'; ?>");
                    string shell = Ui.Write(site, "shell.php", PhpShell);
                    // A .txt file matches neither filter, so it must never reach the log.
                    string text = Ui.Write(site, "note.txt", "text");
                    RichTextBox log = Ui.Get<RichTextBox>(main, "rtbList");
                    // Exactly one file in quarantine shows that only the shell was moved.
                    Assert.True(Ui.Pump(() => log.Text.Contains(clean) && Directory.GetFiles(quarantine).Length == 1));
                    // The extra second lets any remaining events finish before the assertions.
                    Ui.Pump(() => false, 1);

                    Assert.Contains(shell, log.Text);
                    Assert.DoesNotContain(text, log.Text);
                    Assert.Contains(clean, Ui.TodayLog("watcherLog"));
                    Assert.Contains(shell, Ui.TodayLog("watcherLog/Suspicious"));
                    Assert.Contains(shell, Ui.TodayLog("killLog/Suspicious"));
                    // Removal mode is on and kill mode is off, so the shell is moved out of the
                    // site while the clean file stays.
                    Assert.False(File.Exists(shell));
                    Assert.True(File.Exists(clean));

                    WatchMenu(main).PerformClick();
                    Assert.Equal("开始监控(&S)", WatchMenu(main).Text);
                    string later = Ui.Write(site, "later.php", "<?php ?>");
                    // Gives a stray event two seconds to arrive, so the missing log entry is
                    // meaningful.
                    Ui.Pump(() => false, 2);
                    Assert.DoesNotContain(later, log.Text);

                    // 第二轮开始、停止之后同样不再记录
                    WatchMenu(main).PerformClick();
                    Assert.True(Ui.Pump(() => main.watcherCollection.Count(w => w.EnableRaisingEvents) == 2));
                    WatchMenu(main).PerformClick();
                    string again = Ui.Write(site, "again.php", "<?php ?>");
                    Ui.Pump(() => false, 2);
                    Assert.DoesNotContain(again, log.Text);

                    // 从托盘开始后，主菜单的“停止监控”停止它，而不是再开一次
                    ContextMenuStrip tray = Log.notify.ContextMenuStrip;
                    tray.Show(0, 0);
                    Ui.ClickMenu(tray, "启动监控");
                    tray.Close();
                    // Starting from the tray also updates the main menu, so this click stops the
                    // watchers instead of adding a second set.
                    Assert.Equal("停止监控(&S)", WatchMenu(main).Text);
                    WatchMenu(main).PerformClick();
                    // Stopping empties the collection rather than only disabling the watchers.
                    Assert.Empty(main.watcherCollection);
                    string third = Ui.Write(site, "third.php", "<?php ?>");
                    Ui.Pump(() => false, 2);
                    Assert.DoesNotContain(third, log.Text);
                }
                finally
                {
                    Settings(false, false, removePath);
                }
            });
        }

        [Fact]
        public void Monitor_WithoutWatchFolderSaysSo()
        {
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                JSCom.WatcherPath = "";
                WatchMenu(main).PerformClick();
                // Messages is a list of strings, so this needs a box whose whole text equals the
                // phrase, not one that only contains it.
                Assert.Contains("尚未设置监控目录", Ui.Messages);
                Assert.Equal("开始监控(&S)", WatchMenu(main).Text);
                Assert.Empty(main.watcherCollection);
            });
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void SuspiciousFile_IsDeletedQuarantinedOrOnlyLogged(bool autoKill, bool autoRemove)
        {
            string shell = Ui.Write(Ui.NewFolder(), "shell.php", PhpShell);
            string quarantine = Ui.NewFolder();
            string removePath = JSCom.AutoRemovePath;
            Ui.Run(() =>
            {
                Settings(autoKill, autoRemove, quarantine);
                try
                {
                    // Called directly with no watcher, as if a file-created event had arrived.
                    Log.AddWatcherLog("created：", shell);
                }
                finally
                {
                    Settings(false, false, removePath);
                }
            });
            Assert.Contains(shell, Ui.TodayLog("watcherLog/Suspicious"));
            // For (true,false) the file is deleted, logged in killLog and quarantine stays empty.
            // For (false,true) it is moved, logged, and quarantine holds 1 file. For (false,false)
            // it stays and only the watcher log names it.
            Assert.Equal(!autoKill && !autoRemove, File.Exists(shell));
            Assert.Equal(autoKill || autoRemove, Ui.TodayLog("killLog/Suspicious").Contains(shell));
            Assert.Equal(autoRemove ? 1 : 0, Directory.GetFiles(quarantine).Length);
        }

        [Fact]
        public void SuspiciousFile_FailedMoveGoesToExceptionLog()
        {
            string shell = Ui.Write(Ui.NewFolder(), "shell.php", PhpShell);
            string removePath = JSCom.AutoRemovePath;
            Ui.Run(() =>
            {
                // The "missing" subfolder is never created, so the move target does not exist.
                Settings(false, true, Ui.NewFolder() + "/missing");
                Log.AddWatcherLog("created：", shell);
                Settings(false, false, removePath);
            });
            // The failed move leaves the file in place and writes it to the exception log, not the
            // kill log.
            Assert.True(File.Exists(shell));
            Assert.Contains(shell, Ui.TodayLog("exception"));
            Assert.DoesNotContain(shell, Ui.TodayLog("killLog/Suspicious"));
        }

        [Fact]
        public void SuspiciousFile_HeldOpenByItsWriterIsLoggedWithTheReadError()
        {
            string shell = Ui.Write(Ui.NewFolder(), "open.php", PhpShell);
            // FileShare.None holds an exclusive write handle, so opening the file inside
            // AddWatcherLog fails until the stream is disposed.
            using (new FileStream(shell, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                Log.AddWatcherLog("created：", shell);
            }
            Assert.Contains(shell, Ui.TodayLog("exception"));
            Assert.Contains(shell, Ui.TodayLog("watcherLog"));
        }

        [Fact]
        public void SuspiciousFile_OverTheSizeLimitIsLeftAlone()
        {
            // The 200 added spaces make the file at least 200 bytes, above the 100-byte limit set
            // below.
            string shell = Ui.Write(Ui.NewFolder(), "big.php", PhpShell + new string(' ', 200));
            long maxFileSize = JSCom.MaxFileSize;
            JSCom.MaxFileSize = 100;
            // Kill mode is on, so the file still existing proves the size check stopped the
            // handling.
            Settings(true, false, JSCom.AutoRemovePath);
            Log.AddWatcherLog("created：", shell);
            Settings(false, false, JSCom.AutoRemovePath);
            JSCom.MaxFileSize = maxFileSize;
            Assert.True(File.Exists(shell));
            // An oversized file is not even written to the watcher log.
            Assert.DoesNotContain(shell, Ui.TodayLog("watcherLog"));
        }
    }
}
