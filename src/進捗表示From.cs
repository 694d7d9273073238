/*
 * A borderless, topmost progress window with two progress bars, a status label and a Cancel
 * button, updated from another thread by 進捗表示付きWorkerThread. The constructor replaces the
 * designer's waiting text and button caption with the given message and the localised Cancel
 * caption, and hides the second bar. Pressing Cancel only raises CancelFlag; closing the window is
 * left to the code that polls it.
 */
using InfoSOSA_Language;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenlaVex
{
    public class 進捗表示From : Form
    {
        #region [ここから]デザイナから変更なし部分

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private IContainer components;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region [デザイナから変更]デザイナ部分
                                        //デザイナコード範囲
        #region Windows Form Designer generated code

        /// <summary>
        /// デザイナーサポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Level1ProgressBar = new System.Windows.Forms.ProgressBar();
            this.Level2ProgressBar = new System.Windows.Forms.ProgressBar();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.progMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(167, 58);
            this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(217, 48);
            this.label1.TabIndex = 0;
            this.label1.Text = "整合性チェック中.......\r\nしばらくおまちください。";
            // 
            // Level1ProgressBar
            // 
            this.Level1ProgressBar.Location = new System.Drawing.Point(130, 138);
            this.Level1ProgressBar.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Level1ProgressBar.Name = "Level1ProgressBar";
            this.Level1ProgressBar.Size = new System.Drawing.Size(443, 34);
            this.Level1ProgressBar.TabIndex = 1;
            // 
            // Level2ProgressBar
            // 
            this.Level2ProgressBar.Location = new System.Drawing.Point(130, 182);
            this.Level2ProgressBar.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Level2ProgressBar.Name = "Level2ProgressBar";
            this.Level2ProgressBar.Size = new System.Drawing.Size(443, 34);
            this.Level2ProgressBar.TabIndex = 2;
            // 
            // CancelBtn
            // 
            this.CancelBtn.Location = new System.Drawing.Point(253, 238);
            this.CancelBtn.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(157, 63);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // progMsg
            // 
            this.progMsg.AutoSize = true;
            this.progMsg.Location = new System.Drawing.Point(148, 190);
            this.progMsg.Name = "progMsg";
            this.progMsg.Size = new System.Drawing.Size(52, 18);
            this.progMsg.TabIndex = 4;
            this.progMsg.Text = "";
            // 
            // 進捗表示From
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 320);
            this.Controls.Add(this.progMsg);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.Level2ProgressBar);
            this.Controls.Add(this.Level1ProgressBar);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Name = "進捗表示From";
            this.Text = "進捗状況表示";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion

        public bool CancelFlag = false;

        private static String CAPTION_整合性チェック中 { get; set; } = MessageNamed.GetMessage("進捗表示From_整合性チェック中");

        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ProgressBar Level1ProgressBar;
        public System.Windows.Forms.ProgressBar Level2ProgressBar;
        private System.Windows.Forms.Button CancelBtn;
        public System.Windows.Forms.Label progMsg;

        public 進捗表示From(string waitingMessage)
        {
            InitializeComponent();
            Level2ProgressBar.Visible = false;
            label1.Text = waitingMessage;
            CancelBtn.Text = MessageNamed.CAPTION_CANCEL;
            CancelBtn.Click += (sender, e) =>
            {
                // The button is disabled after the first click, so the flag is set once and later
                // clicks do nothing.
                CancelFlag = true;
                CancelBtn.Enabled = false;
            };
        }
    }
}
