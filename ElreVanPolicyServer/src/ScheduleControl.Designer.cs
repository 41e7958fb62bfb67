namespace ElreVan.Policy.Server
{
    partial class ScheduleControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.rbRunOnce = new System.Windows.Forms.RadioButton();
            this.rbRunRegularly = new System.Windows.Forms.RadioButton();
            this.rbRunUntilSuccess = new System.Windows.Forms.RadioButton();
            this.rbRunOnlyIfNetworkNotReachable = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cbRunEvenIfNetworkNotReachable = new System.Windows.Forms.CheckBox();
            this.dtTime = new System.Windows.Forms.DateTimePicker();
            this.dtDate = new System.Windows.Forms.DateTimePicker();
            this.cbTime = new System.Windows.Forms.CheckBox();
            this.cbRefreshCycle = new System.Windows.Forms.CheckBox();
            this.cbStartupOrLogon = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbRunOnce
            // 
            this.rbRunOnce.AutoSize = true;
            this.rbRunOnce.Location = new System.Drawing.Point(57, 16);
            this.rbRunOnce.Name = "rbRunOnce";
            this.rbRunOnce.Size = new System.Drawing.Size(72, 17);
            this.rbRunOnce.TabIndex = 0;
            this.rbRunOnce.TabStop = true;
            this.rbRunOnce.Text = "Run once";
            this.rbRunOnce.UseVisualStyleBackColor = true;
            // 
            // rbRunRegularly
            // 
            this.rbRunRegularly.AutoSize = true;
            this.rbRunRegularly.Location = new System.Drawing.Point(201, 16);
            this.rbRunRegularly.Name = "rbRunRegularly";
            this.rbRunRegularly.Size = new System.Drawing.Size(87, 17);
            this.rbRunRegularly.TabIndex = 1;
            this.rbRunRegularly.TabStop = true;
            this.rbRunRegularly.Text = "Run regularly";
            this.rbRunRegularly.UseVisualStyleBackColor = true;
            this.rbRunRegularly.CheckedChanged += new System.EventHandler(this.rbRunRegularly_CheckedChanged);
            // 
            // rbRunUntilSuccess
            // 
            this.rbRunUntilSuccess.AutoSize = true;
            this.rbRunUntilSuccess.Location = new System.Drawing.Point(57, 39);
            this.rbRunUntilSuccess.Name = "rbRunUntilSuccess";
            this.rbRunUntilSuccess.Size = new System.Drawing.Size(109, 17);
            this.rbRunUntilSuccess.TabIndex = 2;
            this.rbRunUntilSuccess.TabStop = true;
            this.rbRunUntilSuccess.Text = "Run until success";
            this.rbRunUntilSuccess.UseVisualStyleBackColor = true;
            this.rbRunUntilSuccess.CheckedChanged += new System.EventHandler(this.rbRunUntilSuccess_CheckedChanged);
            // 
            // rbRunOnlyIfNetworkNotReachable
            // 
            this.rbRunOnlyIfNetworkNotReachable.AutoSize = true;
            this.rbRunOnlyIfNetworkNotReachable.Location = new System.Drawing.Point(201, 39);
            this.rbRunOnlyIfNetworkNotReachable.Name = "rbRunOnlyIfNetworkNotReachable";
            this.rbRunOnlyIfNetworkNotReachable.Size = new System.Drawing.Size(227, 17);
            this.rbRunOnlyIfNetworkNotReachable.TabIndex = 3;
            this.rbRunOnlyIfNetworkNotReachable.TabStop = true;
            this.rbRunOnlyIfNetworkNotReachable.Text = "Run only if Network/Domain not reachable";
            this.rbRunOnlyIfNetworkNotReachable.UseVisualStyleBackColor = true;
            this.rbRunOnlyIfNetworkNotReachable.CheckedChanged += new System.EventHandler(this.rbRunOnlyIfNetworkNotReachable_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.dtTime);
            this.panel1.Controls.Add(this.dtDate);
            this.panel1.Controls.Add(this.cbTime);
            this.panel1.Controls.Add(this.cbRefreshCycle);
            this.panel1.Controls.Add(this.cbStartupOrLogon);
            this.panel1.Location = new System.Drawing.Point(28, 62);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(409, 138);
            this.panel1.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.cbRunEvenIfNetworkNotReachable);
            this.panel2.Location = new System.Drawing.Point(-1, 102);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(409, 35);
            this.panel2.TabIndex = 6;
            // 
            // cbRunEvenIfNetworkNotReachable
            // 
            this.cbRunEvenIfNetworkNotReachable.AutoSize = true;
            this.cbRunEvenIfNetworkNotReachable.Location = new System.Drawing.Point(29, 6);
            this.cbRunEvenIfNetworkNotReachable.Name = "cbRunEvenIfNetworkNotReachable";
            this.cbRunEvenIfNetworkNotReachable.Size = new System.Drawing.Size(233, 17);
            this.cbRunEvenIfNetworkNotReachable.TabIndex = 4;
            this.cbRunEvenIfNetworkNotReachable.Text = "Run even if Network/Domain not reachable";
            this.cbRunEvenIfNetworkNotReachable.UseVisualStyleBackColor = true;
            // 
            // dtTime
            // 
            this.dtTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtTime.Location = new System.Drawing.Point(264, 59);
            this.dtTime.Name = "dtTime";
            this.dtTime.ShowUpDown = true;
            this.dtTime.Size = new System.Drawing.Size(125, 20);
            this.dtTime.TabIndex = 5;
            // 
            // dtDate
            // 
            this.dtDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtDate.Location = new System.Drawing.Point(163, 59);
            this.dtDate.Name = "dtDate";
            this.dtDate.Size = new System.Drawing.Size(94, 20);
            this.dtDate.TabIndex = 3;
            this.dtDate.Value = new System.DateTime(2008, 2, 14, 0, 0, 0, 0);
            // 
            // cbTime
            // 
            this.cbTime.AutoSize = true;
            this.cbTime.Location = new System.Drawing.Point(29, 62);
            this.cbTime.Name = "cbTime";
            this.cbTime.Size = new System.Drawing.Size(105, 17);
            this.cbTime.TabIndex = 2;
            this.cbTime.Text = "During this Time:";
            this.cbTime.UseVisualStyleBackColor = true;
            // 
            // cbRefreshCycle
            // 
            this.cbRefreshCycle.AutoSize = true;
            this.cbRefreshCycle.Location = new System.Drawing.Point(29, 39);
            this.cbRefreshCycle.Name = "cbRefreshCycle";
            this.cbRefreshCycle.Size = new System.Drawing.Size(174, 17);
            this.cbRefreshCycle.TabIndex = 1;
            this.cbRefreshCycle.Text = "During 90 minutes refresh cycle";
            this.cbRefreshCycle.UseVisualStyleBackColor = true;
            // 
            // cbStartupOrLogon
            // 
            this.cbStartupOrLogon.AutoSize = true;
            this.cbStartupOrLogon.Location = new System.Drawing.Point(29, 16);
            this.cbStartupOrLogon.Name = "cbStartupOrLogon";
            this.cbStartupOrLogon.Size = new System.Drawing.Size(129, 17);
            this.cbStartupOrLogon.TabIndex = 0;
            this.cbStartupOrLogon.Text = "During Startup/Logon";
            this.cbStartupOrLogon.UseVisualStyleBackColor = true;
            // 
            // ScheduleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.rbRunOnlyIfNetworkNotReachable);
            this.Controls.Add(this.rbRunUntilSuccess);
            this.Controls.Add(this.rbRunRegularly);
            this.Controls.Add(this.rbRunOnce);
            this.Name = "ScheduleControl";
            this.Size = new System.Drawing.Size(464, 212);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

       

        #endregion

        private System.Windows.Forms.RadioButton rbRunOnce;
        private System.Windows.Forms.RadioButton rbRunRegularly;
        private System.Windows.Forms.RadioButton rbRunUntilSuccess;
        private System.Windows.Forms.RadioButton rbRunOnlyIfNetworkNotReachable;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cbRunEvenIfNetworkNotReachable;
        private System.Windows.Forms.DateTimePicker dtDate;
        private System.Windows.Forms.CheckBox cbTime;
        private System.Windows.Forms.CheckBox cbRefreshCycle;
        private System.Windows.Forms.CheckBox cbStartupOrLogon;
        private System.Windows.Forms.DateTimePicker dtTime;
        private System.Windows.Forms.Panel panel2;
    }
}
