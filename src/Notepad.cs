/*
 * Shows the text of the file whose path sits in the second column of a list item. It reads the
 * file with the system default encoding and adds the path to the window title.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace ServerWatcher
{
    public class Notepad : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RichTextBox richTextBoxNotepad;

        private System.ComponentModel.IContainer components = null;

        public Notepad(ListViewItem item)
        {
            InitializeComponent();

            ViewText(item);
        }

        private void ViewText(ListViewItem item)
        {
            // The item must have at least two subitems. If the file no longer exists, the box
            // stays empty and the title unchanged.
            string filepath = item.SubItems[1].Text;

            if (File.Exists(filepath))
            {
                richTextBoxNotepad.Text = File.ReadAllText(filepath, Encoding.Default);
                this.Text = this.Text + " " + item.SubItems[1].Text;
            }
        }

        #region "系统生成"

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

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.richTextBoxNotepad = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();


            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 573);
            this.Controls.Add(this.richTextBoxNotepad);
            this.MinimumSize = this.Size;
            this.Name = "Notepad";
            this.Text = "文本显示";
            this.ResumeLayout(false);

            this.richTextBoxNotepad.Location = new System.Drawing.Point(0, 0);
            this.richTextBoxNotepad.Name = "richTextBoxNotepad";
            this.richTextBoxNotepad.Size = new System.Drawing.Size(this.Size.Width - 12, this.Size.Height - 12);
            this.richTextBoxNotepad.TabIndex = 0;
            this.richTextBoxNotepad.Text = "";
            this.SizeChanged += new EventHandler(Notepad_SizeChanged);

            try
            {
                this.Icon = new Icon(JSCom.RootPath + "/images/ico/notepad.ico");
            }
            catch { }

        }

        #endregion

        #endregion

        private void Notepad_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the text box 12 pixels smaller than the form in each direction, the same
            // formula InitializeComponent uses for its first size.
            this.richTextBoxNotepad.Size = new System.Drawing.Size(this.Size.Width - 12, this.Size.Height - 12);
        }
    }
}
