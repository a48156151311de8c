/*
 * Settings dialog for the watcher. On load it copies the static JSCom settings into its controls.
 * On OK it validates the folders, writes the control values back into JSCom and then saves them to
 * config\ini.ini as key=value lines. Values assigned to JSCom take effect in memory at once,
 * whether or not the ini write follows.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace ServerWatcher.Tool
{
    public class Option : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblWatherPath;
        private System.Windows.Forms.TextBox txtWatcherPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox groupBoxPath;
        private System.Windows.Forms.GroupBox groupBoxFileType;
        private Button btnCancel;
        private GroupBox groupBoxWatherType;
        private CheckBox checkboxNewFile;
        private CheckBox checkBoxChangeSize;
        private CheckBox checkBoxRename;
        private TextBox txtWatcherFileType;
        private Label lblWatcherFileType;
        private Label lblWatcherFileTypeAll;
        private GroupBox groupBoxOther;
        private CheckBox checkBoxWatcherChild;
        private CheckBox checkBoxDeleteFile;
        private CheckBox ckCloseToNotify;
        private RadioButton rbFundToMove;
        private RadioButton rbFundToKill;
        private Label lblFundTip;
        private RadioButton rbFundToNone;
        private Label lblAutoRemoveTip;
        private TextBox txtRemovePath;
        private Button btnBrowserRemovePath;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Option));
            this.lblWatherPath = new System.Windows.Forms.Label();
            this.txtWatcherPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.groupBoxPath = new System.Windows.Forms.GroupBox();
            this.checkBoxWatcherChild = new System.Windows.Forms.CheckBox();
            this.groupBoxFileType = new System.Windows.Forms.GroupBox();
            this.lblWatcherFileTypeAll = new System.Windows.Forms.Label();
            this.lblWatcherFileType = new System.Windows.Forms.Label();
            this.txtWatcherFileType = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBoxWatherType = new System.Windows.Forms.GroupBox();
            this.checkBoxDeleteFile = new System.Windows.Forms.CheckBox();
            this.checkBoxRename = new System.Windows.Forms.CheckBox();
            this.checkBoxChangeSize = new System.Windows.Forms.CheckBox();
            this.checkboxNewFile = new System.Windows.Forms.CheckBox();
            this.groupBoxOther = new System.Windows.Forms.GroupBox();
            this.btnBrowserRemovePath = new System.Windows.Forms.Button();
            this.txtRemovePath = new System.Windows.Forms.TextBox();
            this.lblAutoRemoveTip = new System.Windows.Forms.Label();
            this.lblFundTip = new System.Windows.Forms.Label();
            this.rbFundToNone = new System.Windows.Forms.RadioButton();
            this.rbFundToMove = new System.Windows.Forms.RadioButton();
            this.rbFundToKill = new System.Windows.Forms.RadioButton();
            this.ckCloseToNotify = new System.Windows.Forms.CheckBox();
            this.groupBoxPath.SuspendLayout();
            this.groupBoxFileType.SuspendLayout();
            this.groupBoxWatherType.SuspendLayout();
            this.groupBoxOther.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblWatherPath
            // 
            this.lblWatherPath.AutoSize = true;
            this.lblWatherPath.Location = new System.Drawing.Point(15, 23);
            this.lblWatherPath.Name = "lblWatherPath";
            this.lblWatherPath.Size = new System.Drawing.Size(65, 12);
            this.lblWatherPath.TabIndex = 0;
            this.lblWatherPath.Text = "监控目录：";
            // 
            // txtWatcherPath
            // 
            this.txtWatcherPath.Location = new System.Drawing.Point(18, 38);
            this.txtWatcherPath.Name = "txtWatcherPath";
            this.txtWatcherPath.Size = new System.Drawing.Size(242, 21);
            this.txtWatcherPath.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.AutoSize = true;
            this.btnBrowse.Location = new System.Drawing.Point(17, 61);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(57, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "浏览...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(181, 238);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "确  定";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // groupBoxPath
            // 
            this.groupBoxPath.Controls.Add(this.checkBoxWatcherChild);
            this.groupBoxPath.Controls.Add(this.txtWatcherPath);
            this.groupBoxPath.Controls.Add(this.lblWatherPath);
            this.groupBoxPath.Controls.Add(this.btnBrowse);
            this.groupBoxPath.Location = new System.Drawing.Point(5, 7);
            this.groupBoxPath.Name = "groupBoxPath";
            this.groupBoxPath.Size = new System.Drawing.Size(275, 90);
            this.groupBoxPath.TabIndex = 4;
            this.groupBoxPath.TabStop = false;
            this.groupBoxPath.Text = "路径设置";
            // 
            // checkBoxWatcherChild
            // 
            this.checkBoxWatcherChild.AutoSize = true;
            this.checkBoxWatcherChild.Location = new System.Drawing.Point(176, 68);
            this.checkBoxWatcherChild.Name = "checkBoxWatcherChild";
            this.checkBoxWatcherChild.Size = new System.Drawing.Size(84, 16);
            this.checkBoxWatcherChild.TabIndex = 3;
            this.checkBoxWatcherChild.Text = "监控子目录";
            this.checkBoxWatcherChild.UseVisualStyleBackColor = true;
            // 
            // groupBoxFileType
            // 
            this.groupBoxFileType.Controls.Add(this.lblWatcherFileTypeAll);
            this.groupBoxFileType.Controls.Add(this.lblWatcherFileType);
            this.groupBoxFileType.Controls.Add(this.txtWatcherFileType);
            this.groupBoxFileType.Location = new System.Drawing.Point(5, 113);
            this.groupBoxFileType.Name = "groupBoxFileType";
            this.groupBoxFileType.Size = new System.Drawing.Size(275, 112);
            this.groupBoxFileType.TabIndex = 5;
            this.groupBoxFileType.TabStop = false;
            this.groupBoxFileType.Text = "监控文件类型设置";
            // 
            // lblWatcherFileTypeAll
            // 
            this.lblWatcherFileTypeAll.AutoSize = true;
            this.lblWatcherFileTypeAll.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lblWatcherFileTypeAll.Location = new System.Drawing.Point(14, 81);
            this.lblWatcherFileTypeAll.Name = "lblWatcherFileTypeAll";
            this.lblWatcherFileTypeAll.Size = new System.Drawing.Size(167, 12);
            this.lblWatcherFileTypeAll.TabIndex = 2;
            this.lblWatcherFileTypeAll.Text = "如监控所有文件请填写星号(*)";
            // 
            // lblWatcherFileType
            // 
            this.lblWatcherFileType.AutoSize = true;
            this.lblWatcherFileType.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lblWatcherFileType.Location = new System.Drawing.Point(15, 61);
            this.lblWatcherFileType.Name = "lblWatcherFileType";
            this.lblWatcherFileType.Size = new System.Drawing.Size(149, 12);
            this.lblWatcherFileType.TabIndex = 1;
            this.lblWatcherFileType.Text = "多个请用半角分号隔开(;) ";
            // 
            // txtWatcherFileType
            // 
            this.txtWatcherFileType.Location = new System.Drawing.Point(17, 32);
            this.txtWatcherFileType.Name = "txtWatcherFileType";
            this.txtWatcherFileType.Size = new System.Drawing.Size(243, 21);
            this.txtWatcherFileType.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(333, 238);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "取  消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBoxWatherType
            // 
            this.groupBoxWatherType.Controls.Add(this.checkBoxDeleteFile);
            this.groupBoxWatherType.Controls.Add(this.checkBoxRename);
            this.groupBoxWatherType.Controls.Add(this.checkBoxChangeSize);
            this.groupBoxWatherType.Controls.Add(this.checkboxNewFile);
            this.groupBoxWatherType.Location = new System.Drawing.Point(301, 7);
            this.groupBoxWatherType.Name = "groupBoxWatherType";
            this.groupBoxWatherType.Size = new System.Drawing.Size(272, 90);
            this.groupBoxWatherType.TabIndex = 7;
            this.groupBoxWatherType.TabStop = false;
            this.groupBoxWatherType.Text = "监控类型";
            // 
            // checkBoxDeleteFile
            // 
            this.checkBoxDeleteFile.AutoSize = true;
            this.checkBoxDeleteFile.Location = new System.Drawing.Point(18, 59);
            this.checkBoxDeleteFile.Name = "checkBoxDeleteFile";
            this.checkBoxDeleteFile.Size = new System.Drawing.Size(72, 16);
            this.checkBoxDeleteFile.TabIndex = 4;
            this.checkBoxDeleteFile.Text = "删除文件";
            this.checkBoxDeleteFile.UseVisualStyleBackColor = true;
            // 
            // checkBoxRename
            // 
            this.checkBoxRename.AutoSize = true;
            this.checkBoxRename.Location = new System.Drawing.Point(150, 59);
            this.checkBoxRename.Name = "checkBoxRename";
            this.checkBoxRename.Size = new System.Drawing.Size(84, 16);
            this.checkBoxRename.TabIndex = 3;
            this.checkBoxRename.Text = "重命名文件";
            this.checkBoxRename.UseVisualStyleBackColor = true;
            // 
            // checkBoxChangeSize
            // 
            this.checkBoxChangeSize.AutoSize = true;
            this.checkBoxChangeSize.Location = new System.Drawing.Point(150, 27);
            this.checkBoxChangeSize.Name = "checkBoxChangeSize";
            this.checkBoxChangeSize.Size = new System.Drawing.Size(72, 16);
            this.checkBoxChangeSize.TabIndex = 2;
            this.checkBoxChangeSize.Text = "更改文件";
            this.checkBoxChangeSize.UseVisualStyleBackColor = true;
            // 
            // checkboxNewFile
            // 
            this.checkboxNewFile.AutoSize = true;
            this.checkboxNewFile.Location = new System.Drawing.Point(18, 27);
            this.checkboxNewFile.Name = "checkboxNewFile";
            this.checkboxNewFile.Size = new System.Drawing.Size(72, 16);
            this.checkboxNewFile.TabIndex = 0;
            this.checkboxNewFile.Text = "创建文件";
            this.checkboxNewFile.UseVisualStyleBackColor = true;
            // 
            // groupBoxOther
            // 
            this.groupBoxOther.Controls.Add(this.btnBrowserRemovePath);
            this.groupBoxOther.Controls.Add(this.txtRemovePath);
            this.groupBoxOther.Controls.Add(this.lblAutoRemoveTip);
            this.groupBoxOther.Controls.Add(this.lblFundTip);
            this.groupBoxOther.Controls.Add(this.rbFundToNone);
            this.groupBoxOther.Controls.Add(this.rbFundToMove);
            this.groupBoxOther.Controls.Add(this.rbFundToKill);
            this.groupBoxOther.Controls.Add(this.ckCloseToNotify);
            this.groupBoxOther.Location = new System.Drawing.Point(301, 114);
            this.groupBoxOther.Name = "groupBoxOther";
            this.groupBoxOther.Size = new System.Drawing.Size(271, 110);
            this.groupBoxOther.TabIndex = 8;
            this.groupBoxOther.TabStop = false;
            this.groupBoxOther.Text = "其他监控设置";
            // 
            // btnBrowserRemovePath
            // 
            this.btnBrowserRemovePath.AutoSize = true;
            this.btnBrowserRemovePath.Location = new System.Drawing.Point(208, 80);
            this.btnBrowserRemovePath.Name = "btnBrowserRemovePath";
            this.btnBrowserRemovePath.Size = new System.Drawing.Size(57, 22);
            this.btnBrowserRemovePath.TabIndex = 4;
            this.btnBrowserRemovePath.Text = "浏览...";
            this.btnBrowserRemovePath.UseVisualStyleBackColor = true;
            this.btnBrowserRemovePath.Click += new System.EventHandler(this.btnBrowserRemovePath_Click);
            // 
            // txtRemovePath
            // 
            this.txtRemovePath.Location = new System.Drawing.Point(16, 81);
            this.txtRemovePath.Name = "txtRemovePath";
            this.txtRemovePath.Size = new System.Drawing.Size(186, 21);
            this.txtRemovePath.TabIndex = 4;
            // 
            // lblAutoRemoveTip
            // 
            this.lblAutoRemoveTip.AutoSize = true;
            this.lblAutoRemoveTip.Location = new System.Drawing.Point(14, 67);
            this.lblAutoRemoveTip.Name = "lblAutoRemoveTip";
            this.lblAutoRemoveTip.Size = new System.Drawing.Size(113, 12);
            this.lblAutoRemoveTip.TabIndex = 10;
            this.lblAutoRemoveTip.Text = "隔离文件存放目录：";
            // 
            // lblFundTip
            // 
            this.lblFundTip.AutoSize = true;
            this.lblFundTip.Location = new System.Drawing.Point(14, 42);
            this.lblFundTip.Name = "lblFundTip";
            this.lblFundTip.Size = new System.Drawing.Size(101, 12);
            this.lblFundTip.TabIndex = 9;
            this.lblFundTip.Text = "发现可疑文件时：";
            // 
            // rbFundToNone
            // 
            this.rbFundToNone.AutoSize = true;
            this.rbFundToNone.Checked = true;
            this.rbFundToNone.Location = new System.Drawing.Point(115, 41);
            this.rbFundToNone.Name = "rbFundToNone";
            this.rbFundToNone.Size = new System.Drawing.Size(59, 16);
            this.rbFundToNone.TabIndex = 8;
            this.rbFundToNone.TabStop = true;
            this.rbFundToNone.Text = "仅记录";
            this.rbFundToNone.UseVisualStyleBackColor = true;
            // 
            // rbFundToMove
            // 
            this.rbFundToMove.AutoSize = true;
            this.rbFundToMove.Location = new System.Drawing.Point(222, 41);
            this.rbFundToMove.Name = "rbFundToMove";
            this.rbFundToMove.Size = new System.Drawing.Size(47, 16);
            this.rbFundToMove.TabIndex = 7;
            this.rbFundToMove.TabStop = true;
            this.rbFundToMove.Text = "隔离";
            this.rbFundToMove.UseVisualStyleBackColor = true;
            // 
            // rbFundToKill
            // 
            this.rbFundToKill.AutoSize = true;
            this.rbFundToKill.Location = new System.Drawing.Point(175, 41);
            this.rbFundToKill.Name = "rbFundToKill";
            this.rbFundToKill.Size = new System.Drawing.Size(47, 16);
            this.rbFundToKill.TabIndex = 6;
            this.rbFundToKill.TabStop = true;
            this.rbFundToKill.Text = "删除";
            this.rbFundToKill.UseVisualStyleBackColor = true;
            // 
            // ckCloseToNotify
            // 
            this.ckCloseToNotify.AutoSize = true;
            this.ckCloseToNotify.Location = new System.Drawing.Point(18, 19);
            this.ckCloseToNotify.Name = "ckCloseToNotify";
            this.ckCloseToNotify.Size = new System.Drawing.Size(180, 16);
            this.ckCloseToNotify.TabIndex = 5;
            this.ckCloseToNotify.Text = "点击关闭按钮时最小化到托盘";
            this.ckCloseToNotify.UseVisualStyleBackColor = true;
            // 
            // Option
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 273);
            this.Controls.Add(this.groupBoxOther);
            this.Controls.Add(this.groupBoxWatherType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBoxFileType);
            this.Controls.Add(this.groupBoxPath);
            this.Controls.Add(this.btnSave);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(600, 300);
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "Option";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "选项";
            this.Load += new System.EventHandler(this.Option_Load);
            this.groupBoxPath.ResumeLayout(false);
            this.groupBoxPath.PerformLayout();
            this.groupBoxFileType.ResumeLayout(false);
            this.groupBoxFileType.PerformLayout();
            this.groupBoxWatherType.ResumeLayout(false);
            this.groupBoxWatherType.PerformLayout();
            this.groupBoxOther.ResumeLayout(false);
            this.groupBoxOther.PerformLayout();
            this.ResumeLayout(false);

            this.Icon = JSCom.DefaultIcon;
        }

        private void btnBrowserRemovePath_Click(object sender, EventArgs e)
        {
            this.SetFolder(this.txtRemovePath);
        }

        #region "系统生成"

        private System.ComponentModel.IContainer components = null;

        public Option()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Opens a folder picker and copies the chosen path into the given box only on OK;
        /// cancelling leaves the existing text.
        /// </summary>
        private void SetFolder(TextBox txtTarget)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                DialogResult dr = folderBrowserDialog.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    txtTarget.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            this.SetFolder(this.txtWatcherPath);
        }

        private void LoadConfig()
        {
            this.txtWatcherPath.Text = JSCom.WatcherPath;
            this.checkBoxWatcherChild.Checked = JSCom.IncludeSubdirectories;

            this.txtWatcherFileType.Text = JSCom.WatcherFileType;
            this.checkBoxChangeSize.Checked = JSCom.WatcherEvent_Changed;
            this.checkBoxDeleteFile.Checked = JSCom.WatcherEvent_Deleted;
            this.checkboxNewFile.Checked = JSCom.WatcherEvent_Created;
            this.checkBoxRename.Checked = JSCom.WatcherEvent_Renamed;

            this.ckCloseToNotify.Checked = JSCom.ClosingToNotify;
            // rbFundToNone starts checked from the designer, so it stays selected when neither
            // flag is set. If both flags are set, the quarantine button wins because it is checked
            // last and unchecks the others in its group.
            if (JSCom.AutoKill)
            {
                this.rbFundToKill.Checked = true;
            }
            if (JSCom.AutoRemove)
            {
                this.rbFundToMove.Checked = true;
            }
            this.txtRemovePath.Text = JSCom.AutoRemovePath;
        }

        /// <summary>
        /// Runs after the constructor's InitializeComponent, so the JSCom values override the
        /// designer defaults.
        /// </summary>
        private void Option_Load(object sender, EventArgs e)
        {
            LoadConfig();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string wPath = this.txtWatcherPath.Text;
            // An invalid watch folder returns before any setting is assigned, so nothing changes
            // in memory or on disk.
            if (Directory.Exists(wPath))
            {
                JSCom.WatcherPath = wPath;
                JSCom.IncludeSubdirectories = this.checkBoxWatcherChild.Checked;
            }
            else
            {
                JSCom.ShowMessage("设置的监控路径不正确");
                return;
            }
            // Stored as typed, without parsing; the labels ask for semicolon-separated patterns
            // such as "*.asp;*.php", or "*" for all files.
            JSCom.WatcherFileType = this.txtWatcherFileType.Text;
            JSCom.WatcherEvent_Created = this.checkboxNewFile.Checked;
            JSCom.WatcherEvent_Deleted = this.checkBoxDeleteFile.Checked;
            JSCom.WatcherEvent_Renamed = this.checkBoxRename.Checked;
            JSCom.WatcherEvent_Changed = this.checkBoxChangeSize.Checked;

            // File type, event and action settings are already assigned by this point. When
            // quarantine is chosen, an invalid quarantine folder returns without writing the ini, so
            // those values stay in memory but are not saved. Otherwise the previous folder is kept.
            string arPath = this.txtRemovePath.Text;
            // The three action radio buttons share groupBoxOther, so exactly one is checked.
            // AutoKill and AutoRemove therefore never both become true here.
            JSCom.AutoKill = this.rbFundToKill.Checked;
            JSCom.AutoRemove = this.rbFundToMove.Checked;
            JSCom.ClosingToNotify = this.ckCloseToNotify.Checked;
            if (Directory.Exists(arPath))
            {
                JSCom.AutoRemovePath = arPath;
            }
            else if (JSCom.AutoRemove)
            {
                JSCom.ShowMessage("设置的隔离路径不正确");
                return;
            }

            // Reached only once both folder checks pass; the ini mirrors every JSCom value
            // assigned above.
            this.SaveToIni();

            JSCom.ShowMessage("设置成功");
            this.Close();
        }

        private void SaveToIni()
        {
            // The existing ini is removed and rewritten from scratch, so only the keys in the
            // array below survive each save.
            string iniPath = JSCom.RootPath + "config\\ini.ini";
            if (File.Exists(iniPath))
            {
                File.Delete(iniPath);
            }

            // Booleans are stored as 1 or 0; the paths and the file type list are written
            // verbatim.
            string[] content = {
			    "WatcherPath=" + JSCom.WatcherPath,
			    "IncludeSubdirectories=" + (JSCom.IncludeSubdirectories ? "1" : "0"), 
			    "WatcherFileType=" + JSCom.WatcherFileType,
			    "WatcherEventChanged=" + (JSCom.WatcherEvent_Changed ? "1" : "0"), 
			    "WatcherEventDeleted=" + (JSCom.WatcherEvent_Deleted ? "1" : "0"), 
			    "WatcherEventCreated=" + (JSCom.WatcherEvent_Created ? "1" : "0"), 
			    "WatcherEventRenamed=" + (JSCom.WatcherEvent_Renamed ? "1" : "0"), 
			    "ClosingToNotify=" + (JSCom.ClosingToNotify ? "1" : "0"), 
			    "AutoKill=" + (JSCom.AutoKill ? "1" : "0"),
                "AutoRemove=" + (JSCom.AutoRemove ? "1" : "0"),
                "AutoRemovePath=" + JSCom.AutoRemovePath
		    };
            File.WriteAllLines(iniPath, content, Encoding.Default);
        }

        /// <summary>
        /// Closes without saving; JSCom keeps the values it had, since loading only reads from it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
