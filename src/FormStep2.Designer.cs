using System;
using System.Windows.Forms;

namespace UpgradeTool
{
    partial class FormStep2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStep2));
            this.grpParam = new System.Windows.Forms.GroupBox();
            this.panelParam = new System.Windows.Forms.Panel();
            this.lblLog = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.trvTaskList = new System.Windows.Forms.TreeView();
            this.lblTaskList = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.grpParam.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpParam
            // 
            this.grpParam.BackColor = System.Drawing.SystemColors.Control;
            this.grpParam.Controls.Add(this.panelParam);
            this.grpParam.Location = new System.Drawing.Point(12, 183);
            this.grpParam.Name = "grpParam";
            this.grpParam.Size = new System.Drawing.Size(530, 174);
            this.grpParam.TabIndex = 3;
            this.grpParam.TabStop = false;
            this.grpParam.Text = "Dynamic Parameters";
            // 
            // panelParam
            // 
            this.panelParam.AutoScroll = true;
            this.panelParam.Location = new System.Drawing.Point(9, 22);
            this.panelParam.Name = "panelParam";
            this.panelParam.Size = new System.Drawing.Size(507, 146);
            this.panelParam.TabIndex = 1;
            // 
            // lblLog
            // 
            this.lblLog.AutoSize = true;
            this.lblLog.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblLog.Location = new System.Drawing.Point(9, 360);
            this.lblLog.Name = "lblLog";
            this.lblLog.Size = new System.Drawing.Size(129, 16);
            this.lblLog.TabIndex = 5;
            this.lblLog.Text = "Log and Exception";
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(12, 379);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(530, 58);
            this.txtLog.TabIndex = 6;
            // 
            // trvTaskList
            // 
            this.trvTaskList.HideSelection = false;
            this.trvTaskList.Location = new System.Drawing.Point(12, 27);
            this.trvTaskList.Name = "trvTaskList";
            this.trvTaskList.Size = new System.Drawing.Size(530, 150);
            this.trvTaskList.TabIndex = 7;
            // 
            // lblTaskList
            // 
            this.lblTaskList.AutoSize = true;
            this.lblTaskList.Location = new System.Drawing.Point(13, 6);
            this.lblTaskList.Name = "lblTaskList";
            this.lblTaskList.Size = new System.Drawing.Size(67, 16);
            this.lblTaskList.TabIndex = 8;
            this.lblTaskList.Text = "Task List";
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(288, 453);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(102, 26);
            this.btnNext.TabIndex = 9;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.btnClose.Location = new System.Drawing.Point(411, 453);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(117, 26);
            this.btnClose.TabIndex = 15;
            this.btnClose.Text = "Close(&C)";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FormStep2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 493);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblTaskList);
            this.Controls.Add(this.trvTaskList);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.lblLog);
            this.Controls.Add(this.grpParam);
            this.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "FormStep2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Upgrade Main";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormStep2_FormClosing);
            this.Load += new System.EventHandler(this.FormStep2_Load);
            this.grpParam.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private GroupBox grpParam;
        private Label lblLog;
        private TextBox txtLog;
        private TreeView trvTaskList;
        private Panel panelParam;
        private Label lblTaskList;
        private Button btnNext;
        private Button btnClose;
    }
}
