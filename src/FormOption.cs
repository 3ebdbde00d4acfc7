using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace OtherHaMute
{
    /// <summary>
    /// Modal dialog for the polling interval; Form1 reads NumericUpDown1 once it closes with OK.
    /// </summary>
    public class FormOption : Form
    {
        //
        // 通常メソッド
        //
        public FormOption()
        {
            InitializeComponent();
            // 現在の監視間隔を表示
            this.NumericUpDown1.Value = ManagingIni.TimerInterval;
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
            this.labelInterval = new System.Windows.Forms.Label();
            this.NumericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.NumericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelInterval
            // 
            this.labelInterval.AutoSize = true;
            this.labelInterval.Location = new System.Drawing.Point(12, 15);
            this.labelInterval.Name = "labelInterval";
            this.labelInterval.Size = new System.Drawing.Size(113, 12);
            this.labelInterval.TabIndex = 0;
            this.labelInterval.Text = "監視間隔（ミリ秒）";
            // 
            // NumericUpDown1
            // 
            this.NumericUpDown1.Location = new System.Drawing.Point(136, 12);
            // 4294967294 ms, the longest period System.Threading.Timer takes
            this.NumericUpDown1.Maximum = new decimal(new int[] { -2, 0, 0, 0 });
            this.NumericUpDown1.Name = "NumericUpDown1";
            this.NumericUpDown1.Size = new System.Drawing.Size(100, 19);
            this.NumericUpDown1.TabIndex = 1;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(80, 45);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(161, 45);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormOption
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(248, 80);
            this.Controls.Add(this.labelInterval);
            this.Controls.Add(this.NumericUpDown1);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOption";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "オプション - あざ～HAみゅ～と";
            ((System.ComponentModel.ISupportInitialize)(this.NumericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public NumericUpDown NumericUpDown1;
        private Label labelInterval;
        private Button buttonOk;
        private Button buttonCancel;
        private IContainer components;
    }
}
