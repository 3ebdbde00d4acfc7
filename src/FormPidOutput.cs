/*
 * Shows the ID and name of a process in a small window, with at most one visible instance. Open
 * creates a window only when none is visible, and UpdatePidText writes a given ID into the title
 * and label and looks up its name. A checkbox, checked at start, keeps the window on top.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace OtherHaMute
{
    public class FormPidOutput : Form
    {
        //
        // 通常メソッド
        //
        private FormPidOutput()
        {
            InitializeComponent();
            this.cbTopmost.Checked = true;
            this.TopMost = true;
        }

        public static void Open()
        {
            // A closed form leaves thisForm set but not visible, so a new form replaces it.
            if ((thisForm != null) && thisForm.Visible) return;
            thisForm = new FormPidOutput();
            thisForm.Show();
        }

        public static void UpdatePidText(uint activeProcessId)
        {
            // Does nothing unless the window is open.
            if ((thisForm == null) || !thisForm.Visible) return;
            thisForm.Text = activeProcessId.ToString() + " - アクティブプロセスID表示";
            thisForm.labelPid.Text = activeProcessId.ToString();
            // Throws ArgumentException when no process has this ID, leaving the old name in place.
            Process processLocal = Process.GetProcessById((int)activeProcessId);
            thisForm.labelName.Text = processLocal.ProcessName;
            processLocal.Close(); processLocal.Dispose();
        }

        //
        // イベントメソッド
        //
        private void cbTopmost_Click(object sender, EventArgs e)
        {
            if (this.cbTopmost.Checked) this.TopMost = true;
            else this.TopMost = false;
        }

        //
        // オーバーライドメソッド
        //
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        //
        // Windows フォーム デザイナによって生成されたコード
        //
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPidOutput));
            this.labelPid = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.cbTopmost = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelPid
            // 
            this.labelPid.Font = new System.Drawing.Font("MS UI Gothic", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.labelPid.Location = new System.Drawing.Point(12, 9);
            this.labelPid.Name = "labelPid";
            this.labelPid.Size = new System.Drawing.Size(128, 40);
            this.labelPid.TabIndex = 0;
            this.labelPid.Text = "?????";
            this.labelPid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelName
            // 
            this.labelName.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.labelName.Location = new System.Drawing.Point(12, 60);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(128, 48);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "アクティブプロセス名";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbTopmost
            // 
            this.cbTopmost.AutoSize = true;
            this.cbTopmost.Location = new System.Drawing.Point(17, 123);
            this.cbTopmost.Name = "cbTopmost";
            this.cbTopmost.Size = new System.Drawing.Size(93, 16);
            this.cbTopmost.TabIndex = 2;
            this.cbTopmost.Text = "最前面に固定";
            this.cbTopmost.UseVisualStyleBackColor = true;
            this.cbTopmost.Click += new System.EventHandler(this.cbTopmost_Click);
            // 
            // FormPidOutput
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(164, 151);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.cbTopmost);
            this.Controls.Add(this.labelPid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormPidOutput";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "アクティブプロセスID表示";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label labelPid;
        private Label labelName;
        private CheckBox cbTopmost;
        private IContainer components;
        /// <summary>
        /// The single shared window that Open replaces and UpdatePidText writes to.
        /// </summary>
        private static FormPidOutput thisForm = null;
    }
}
