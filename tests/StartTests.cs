/*
 * Tests of startup, the Tools menu and the tray: saved settings prefilling the scan tab, the
 * Options dialog writing an ini that a reload reads back, About, launching the updater, hiding to
 * the tray and the three exit routes. Tests that rewrite or delete config/ini.ini keep its text
 * first and write it back in finally, because the file is shared by all tests. Exit runs the test
 * executable in a child process with an argument naming the exit route.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ServerWatcher.Tool;
using Xunit;

namespace ServerWatcher.Tests
{
    /// <summary>
    /// 启动、菜单、选项、关于、检查更新、托盘与退出
    /// </summary>
    public class StartTests
    {
        private static readonly string IniPath = JSCom.RootPath + "config/ini.ini";

        /// <summary>
        /// The Tools menu is the second top-level item; items are found by exact text, mnemonic
        /// ampersand included.
        /// </summary>
        private static ToolStripItem ToolMenu(Main main, string text)
        {
            ToolStripMenuItem tool = (ToolStripMenuItem)main.MainMenuStrip.Items[1];
            return tool.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        [Fact]
        public void Start_ShowsTabsAndPrefillsScanWithSavedSettings()
        {
            string ini = File.ReadAllText(IniPath);
            string site = Ui.NewFolder();
            try
            {
                // Only two keys are written; Config skips absent keys, so other settings keep
                // their current values.
                File.WriteAllText(IniPath, "WatcherPath=" + site + "\nWatcherFileType=php;jsp\n");
                Ui.Run(() =>
                {
                    Main main = Ui.ShowMain();
                    Assert.Equal("服务器文件监控软件", main.Text);
                    TabControl tabs = Ui.Get<TabControl>(main, "tabControlMain");
                    Assert.Contains("木马查杀", tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                    Assert.Contains("监控日志", tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                    // The scan tab is filled from WatcherPath and WatcherFileType.
                    Assert.Equal(site, Ui.Get<TextBox>(main, "txtCheckPath").Text);
                    Assert.Equal("php;jsp", Ui.Get<TextBox>(main, "txtCheckFileType").Text);
                });
            }
            finally
            {
                File.WriteAllText(IniPath, ini);
            }
        }

        [Fact]
        public void Options_SaveWritesIniThatARestartReads()
        {
            string ini = File.ReadAllText(IniPath);
            string site = Ui.NewFolder();
            string quarantine = Ui.NewFolder();
            try
            {
                Ui.Run(() =>
                {
                    Main main = Ui.ShowMain();
                    ToolMenu(main, "选项(&O)").PerformClick();
                    Option option = Application.OpenForms.OfType<Option>().Last();
                    // Lets the new Option form load before its fields are read; the type box
                    // starts with the current WatcherFileType.
                    Application.DoEvents();
                    Assert.Equal(JSCom.WatcherFileType, Ui.Get<TextBox>(option, "txtWatcherFileType").Text);
                    Ui.Get<TextBox>(option, "txtWatcherPath").Text = site;
                    Ui.Get<TextBox>(option, "txtWatcherFileType").Text = "php;asp";
                    Ui.Get<TextBox>(option, "txtRemovePath").Text = quarantine;
                    // Unchecking checkBoxDeleteFile reads back as WatcherEvent_Deleted false, and
                    // rbFundToMove as AutoRemove true.
                    Ui.Get<CheckBox>(option, "checkBoxDeleteFile").Checked = false;
                    Ui.Get<RadioButton>(option, "rbFundToMove").Checked = true;
                    Ui.Click(Ui.Get<Button>(option, "btnSave"));
                    Assert.Contains("设置成功", Ui.Messages);
                    Assert.True(Ui.Pump(() => option.IsDisposed || !option.Visible));

                    // Globals are cleared so the checks after ShowMain pass only if the saved ini
                    // is read again.
                    JSCom.WatcherPath = "";
                    JSCom.WatcherFileType = "";
                    JSCom.WatcherEvent_Deleted = true;
                    JSCom.AutoRemove = false;
                    Ui.ShowMain();
                    Assert.Equal(site, JSCom.WatcherPath);
                    Assert.Equal("php;asp", JSCom.WatcherFileType);
                    Assert.False(JSCom.WatcherEvent_Deleted);
                    Assert.True(JSCom.AutoRemove);
                    // The saved folder comes back with a trailing separator added by the
                    // AutoRemovePath setter.
                    Assert.Equal(quarantine + Path.DirectorySeparatorChar, JSCom.AutoRemovePath);

                    // 不隔离时不必填写隔离目录，原来的目录保留
                    ToolMenu(main, "选项(&O)").PerformClick();
                    option = Application.OpenForms.OfType<Option>().Last();
                    Application.DoEvents();
                    Ui.Get<TextBox>(option, "txtRemovePath").Text = "";
                    Ui.Get<RadioButton>(option, "rbFundToKill").Checked = true;
                    Ui.Click(Ui.Get<Button>(option, "btnSave"));
                    // Two success messages in total show the second save went through, and the ini
                    // now holds AutoKill=1.
                    Assert.Equal(2, Ui.Messages.Count(m => m == "设置成功"));
                    Assert.Contains("AutoKill=1", File.ReadAllText(IniPath));
                    Assert.Contains("AutoRemovePath=" + quarantine + Path.DirectorySeparatorChar, File.ReadAllText(IniPath));
                });
            }
            finally
            {
                File.WriteAllText(IniPath, ini);
            }
        }

        [Fact]
        public void Options_MissingWatchFolderIsRefusedAndCancelCloses()
        {
            string ini = File.ReadAllText(IniPath);
            Ui.Run(() =>
            {
                // Option is shown on its own, without Main; an invalid watch folder brings a
                // message, leaves the ini byte-for-byte unchanged and keeps the form open.
                Option option = new Option();
                option.Show();
                Application.DoEvents();
                Ui.Get<TextBox>(option, "txtWatcherPath").Text = "/no/such/folder";
                Ui.Click(Ui.Get<Button>(option, "btnSave"));
                Assert.Contains("设置的监控路径不正确", Ui.Messages);
                Assert.Equal(ini, File.ReadAllText(IniPath));
                Assert.True(option.Visible);

                Ui.Click(Ui.Get<Button>(option, "btnCancel"));
                Assert.True(Ui.Pump(() => option.IsDisposed || !option.Visible));
            });
        }

        [Fact]
        public void Config_MissingIniKeepsCurrentSettings()
        {
            string ini = File.ReadAllText(IniPath);
            // With the ini deleted, InitConfig returns at once and the value set just before
            // survives.
            File.Delete(IniPath);
            try
            {
                JSCom.WatcherFileType = "php;asp;aspx;jsp";
                Config.InitConfig();
                Assert.Equal("php;asp;aspx;jsp", JSCom.WatcherFileType);
            }
            finally
            {
                File.WriteAllText(IniPath, ini);
            }
        }

        [Fact]
        public void About_OpensWithNameAndVersion()
        {
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                ToolMenu(main, "关于(&A)").PerformClick();
                About about = Application.OpenForms.OfType<About>().Last();
                Assert.True(about.Visible);
                Assert.Equal("服务器文件监控软件", Ui.Get<Label>(about, "lblName").Text);
                Assert.Contains(typeof(Main).Assembly.GetName().Version.ToString(3), Ui.Get<Label>(about, "lblVersion").Text);
                about.Close();
            });
        }

        [Fact]
        public void Upgrade_StartsUpdaterBesideTheProgramOrSaysItIsMissing()
        {
            // Upgrade.exe is looked for beside the program: when absent a not-found message is
            // shown; when present as a script that touches a marker file, it is started.
            string upgrade = JSCom.RootPath + "Upgrade.exe";
            string marker = Path.Combine(Ui.NewFolder(), "started");
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                File.Delete(upgrade);
                ToolMenu(main, "检查更新(&K)").PerformClick();
                Assert.Contains("升级程序文件未找到", Ui.Messages);

                File.WriteAllText(upgrade, "#!/bin/sh\ntouch " + marker + "\n");
                Process.Start("chmod", "+x " + upgrade).WaitForExit();
                try
                {
                    ToolMenu(main, "检查更新(&K)").PerformClick();
                    Assert.True(Ui.Pump(() => File.Exists(marker)));
                }
                finally
                {
                    File.Delete(upgrade);
                }
            });
        }

        [Fact]
        public void Tray_CloseHidesWindowAndTrayShowsItAgain()
        {
            Ui.Run(() =>
            {
                Main main = Ui.ShowMain();
                // With ClosingToNotify on, closing the window hides it instead, and both the tray
                // menu item and a double-click on the tray icon show it again.
                JSCom.ClosingToNotify = true;
                try
                {
                    main.Close();
                    Assert.False(main.Visible);

                    ContextMenuStrip tray = Log.notify.ContextMenuStrip;
                    tray.Show(0, 0);
                    Ui.ClickMenu(tray, "打开主面板");
                    tray.Close();
                    Assert.True(main.Visible);

                    main.Hide();
                    Ui.Raise(Log.notify, "OnDoubleClick", EventArgs.Empty);
                    Assert.True(main.Visible);

                    // 点在菜单边框上，不是任何一项
                    tray.Show(0, 0);
                    // Confirms the point hits no item; the click passes as long as handling it
                    // does not throw.
                    Assert.Null(tray.GetItemAt(0, 0));
                    Ui.Raise(tray, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    tray.Close();
                }
                finally
                {
                    JSCom.ClosingToNotify = false;
                }
            });
        }

        [Theory]
        [InlineData("menu")]
        [InlineData("tray")]
        [InlineData("close")]
        public void Exit_EndsTheProgram(string how)
        {
            // The child gets the route as its only argument and must exit with code 0 within 60
            // seconds; its error output becomes the failure message.
            Process child = Process.Start(new ProcessStartInfo("mono", "\"" + JSCom.RootPath + "ServerWatcher.Tests.exe\" " + how) { UseShellExecute = false, RedirectStandardError = true });
            Assert.True(child.WaitForExit(60000), "程序没有退出");
            Assert.True(child.ExitCode == 0, child.StandardError.ReadToEnd());
        }
    }
}
