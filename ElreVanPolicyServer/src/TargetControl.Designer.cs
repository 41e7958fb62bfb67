namespace ElreVan.Policy.Server
{
    partial class TargetControl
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
            this.labelTargetType = new System.Windows.Forms.Label();
            this.labelTargetName = new System.Windows.Forms.Label();
            this.labelPackageType = new System.Windows.Forms.Label();
            this.comboBoxTargetName = new System.Windows.Forms.ComboBox();
            this.rbDomain = new System.Windows.Forms.RadioButton();
            this.rbOU = new System.Windows.Forms.RadioButton();
            this.rbGroup = new System.Windows.Forms.RadioButton();
            this.rbComputer = new System.Windows.Forms.RadioButton();
            this.rbUser = new System.Windows.Forms.RadioButton();
            this.rbptComputer = new System.Windows.Forms.RadioButton();
            this.rbptUser = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTargetType
            // 
            this.labelTargetType.AutoSize = true;
            this.labelTargetType.Location = new System.Drawing.Point(38, 31);
            this.labelTargetType.Name = "labelTargetType";
            this.labelTargetType.Size = new System.Drawing.Size(68, 13);
            this.labelTargetType.TabIndex = 0;
            this.labelTargetType.Text = "Target Type:";
            // 
            // labelTargetName
            // 
            this.labelTargetName.AutoSize = true;
            this.labelTargetName.Location = new System.Drawing.Point(34, 62);
            this.labelTargetName.Name = "labelTargetName";
            this.labelTargetName.Size = new System.Drawing.Size(72, 13);
            this.labelTargetName.TabIndex = 1;
            this.labelTargetName.Text = "Target Name:";
            // 
            // labelPackageType
            // 
            this.labelPackageType.AutoSize = true;
            this.labelPackageType.Location = new System.Drawing.Point(26, 97);
            this.labelPackageType.Name = "labelPackageType";
            this.labelPackageType.Size = new System.Drawing.Size(80, 13);
            this.labelPackageType.TabIndex = 5;
            this.labelPackageType.Text = "Package Type:";
            // 
            // comboBoxTargetName
            // 
            this.comboBoxTargetName.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.comboBoxTargetName.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.comboBoxTargetName.FormattingEnabled = true;
            this.comboBoxTargetName.Location = new System.Drawing.Point(122, 59);
            this.comboBoxTargetName.Name = "comboBoxTargetName";
            this.comboBoxTargetName.Size = new System.Drawing.Size(298, 21);
            this.comboBoxTargetName.TabIndex = 7;
            // 
            // rbDomain
            // 
            this.rbDomain.AutoSize = true;
            this.rbDomain.Location = new System.Drawing.Point(122, 29);
            this.rbDomain.Name = "rbDomain";
            this.rbDomain.Size = new System.Drawing.Size(61, 17);
            this.rbDomain.TabIndex = 8;
            this.rbDomain.TabStop = true;
            this.rbDomain.Text = "Domain";
            this.rbDomain.UseVisualStyleBackColor = true;
            this.rbDomain.CheckedChanged += new System.EventHandler(this.rbDomain_CheckedChanged);
            // 
            // rbOU
            // 
            this.rbOU.AutoSize = true;
            this.rbOU.Location = new System.Drawing.Point(189, 29);
            this.rbOU.Name = "rbOU";
            this.rbOU.Size = new System.Drawing.Size(41, 17);
            this.rbOU.TabIndex = 9;
            this.rbOU.TabStop = true;
            this.rbOU.Text = "OU";
            this.rbOU.UseVisualStyleBackColor = true;
            this.rbOU.CheckedChanged += new System.EventHandler(this.rbOU_CheckedChanged);
            // 
            // rbGroup
            // 
            this.rbGroup.AutoSize = true;
            this.rbGroup.Location = new System.Drawing.Point(236, 29);
            this.rbGroup.Name = "rbGroup";
            this.rbGroup.Size = new System.Drawing.Size(54, 17);
            this.rbGroup.TabIndex = 10;
            this.rbGroup.TabStop = true;
            this.rbGroup.Text = "Group";
            this.rbGroup.UseVisualStyleBackColor = true;
            this.rbGroup.CheckedChanged += new System.EventHandler(this.rbGroup_CheckedChanged);
            // 
            // rbComputer
            // 
            this.rbComputer.AutoSize = true;
            this.rbComputer.Location = new System.Drawing.Point(297, 29);
            this.rbComputer.Name = "rbComputer";
            this.rbComputer.Size = new System.Drawing.Size(70, 17);
            this.rbComputer.TabIndex = 11;
            this.rbComputer.TabStop = true;
            this.rbComputer.Text = "Computer";
            this.rbComputer.UseVisualStyleBackColor = true;
            this.rbComputer.CheckedChanged += new System.EventHandler(this.rbComputer_CheckedChanged);
            // 
            // rbUser
            // 
            this.rbUser.AutoSize = true;
            this.rbUser.Location = new System.Drawing.Point(373, 29);
            this.rbUser.Name = "rbUser";
            this.rbUser.Size = new System.Drawing.Size(47, 17);
            this.rbUser.TabIndex = 12;
            this.rbUser.TabStop = true;
            this.rbUser.Text = "User";
            this.rbUser.UseVisualStyleBackColor = true;
            this.rbUser.CheckedChanged += new System.EventHandler(this.rbUser_CheckedChanged);
            // 
            // rbptComputer
            // 
            this.rbptComputer.AutoSize = true;
            this.rbptComputer.Location = new System.Drawing.Point(10, 9);
            this.rbptComputer.Name = "rbptComputer";
            this.rbptComputer.Size = new System.Drawing.Size(70, 17);
            this.rbptComputer.TabIndex = 13;
            this.rbptComputer.TabStop = true;
            this.rbptComputer.Text = "Computer";
            this.rbptComputer.UseVisualStyleBackColor = true;
            // 
            // rbptUser
            // 
            this.rbptUser.AutoSize = true;
            this.rbptUser.Location = new System.Drawing.Point(86, 9);
            this.rbptUser.Name = "rbptUser";
            this.rbptUser.Size = new System.Drawing.Size(47, 17);
            this.rbptUser.TabIndex = 14;
            this.rbptUser.TabStop = true;
            this.rbptUser.Text = "User";
            this.rbptUser.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbptComputer);
            this.panel1.Controls.Add(this.rbptUser);
            this.panel1.Location = new System.Drawing.Point(112, 86);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 39);
            this.panel1.TabIndex = 15;
            // 
            // TargetControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.rbUser);
            this.Controls.Add(this.rbComputer);
            this.Controls.Add(this.rbGroup);
            this.Controls.Add(this.rbOU);
            this.Controls.Add(this.rbDomain);
            this.Controls.Add(this.comboBoxTargetName);
            this.Controls.Add(this.labelPackageType);
            this.Controls.Add(this.labelTargetName);
            this.Controls.Add(this.labelTargetType);
            this.Name = "TargetControl";
            this.Size = new System.Drawing.Size(442, 152);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTargetType;
        private System.Windows.Forms.Label labelTargetName;
        private System.Windows.Forms.Label labelPackageType;
        private System.Windows.Forms.ComboBox comboBoxTargetName;
        private System.Windows.Forms.RadioButton rbDomain;
        private System.Windows.Forms.RadioButton rbOU;
        private System.Windows.Forms.RadioButton rbGroup;
        private System.Windows.Forms.RadioButton rbComputer;
        private System.Windows.Forms.RadioButton rbUser;
        private System.Windows.Forms.RadioButton rbptComputer;
        private System.Windows.Forms.RadioButton rbptUser;
        private System.Windows.Forms.Panel panel1;
    }
}
