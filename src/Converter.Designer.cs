namespace VppMigrationTool
{
    partial class Converter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Converter));
            this.sitePath_txt = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.start_btn = new System.Windows.Forms.Button();
            this.status_txt = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.regFileData_lbx = new System.Windows.Forms.ListBox();
            this.keepIdentity_cbx = new System.Windows.Forms.CheckBox();
            this.keepSummary_cbx = new System.Windows.Forms.CheckBox();
            this.continueOnError_cbx = new System.Windows.Forms.CheckBox();
            this.showLog_cbx = new System.Windows.Forms.CheckBox();
            this.connectToSite_btn = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rootFolder_cbox = new System.Windows.Forms.CheckBox();
            this.runParallel_checkBox = new System.Windows.Forms.CheckBox();
            this.browseFolder = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.vpps_lbx = new System.Windows.Forms.CheckedListBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // sitePath_txt
            // 
            this.sitePath_txt.Location = new System.Drawing.Point(64, 30);
            this.sitePath_txt.Name = "sitePath_txt";
            this.sitePath_txt.Size = new System.Drawing.Size(554, 20);
            this.sitePath_txt.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Site Path";
            // 
            // start_btn
            // 
            this.start_btn.Location = new System.Drawing.Point(13, 467);
            this.start_btn.Name = "start_btn";
            this.start_btn.Size = new System.Drawing.Size(96, 25);
            this.start_btn.TabIndex = 2;
            this.start_btn.Text = "Migrate";
            this.start_btn.UseVisualStyleBackColor = true;
            this.start_btn.Click += new System.EventHandler(this.migrate_btn_Click);
            // 
            // status_txt
            // 
            this.status_txt.BackColor = System.Drawing.SystemColors.Menu;
            this.status_txt.Location = new System.Drawing.Point(13, 498);
            this.status_txt.Multiline = true;
            this.status_txt.Name = "status_txt";
            this.status_txt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.status_txt.Size = new System.Drawing.Size(644, 270);
            this.status_txt.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 105);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(144, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Select Virtual Path Providers:";
            // 
            // regFileData_lbx
            // 
            this.regFileData_lbx.Enabled = false;
            this.regFileData_lbx.FormattingEnabled = true;
            this.regFileData_lbx.Location = new System.Drawing.Point(363, 125);
            this.regFileData_lbx.Name = "regFileData_lbx";
            this.regFileData_lbx.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.regFileData_lbx.Size = new System.Drawing.Size(294, 121);
            this.regFileData_lbx.TabIndex = 7;
            // 
            // keepIdentity_cbx
            // 
            this.keepIdentity_cbx.AutoSize = true;
            this.keepIdentity_cbx.Checked = true;
            this.keepIdentity_cbx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.keepIdentity_cbx.Location = new System.Drawing.Point(30, 19);
            this.keepIdentity_cbx.Name = "keepIdentity_cbx";
            this.keepIdentity_cbx.Size = new System.Drawing.Size(400, 17);
            this.keepIdentity_cbx.TabIndex = 9;
            this.keepIdentity_cbx.Text = "Keep identity (the resources will be migrated with same ID to avoid broken links)";
            this.keepIdentity_cbx.UseVisualStyleBackColor = true;
            // 
            // keepSummary_cbx
            // 
            this.keepSummary_cbx.AutoSize = true;
            this.keepSummary_cbx.Checked = true;
            this.keepSummary_cbx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.keepSummary_cbx.Location = new System.Drawing.Point(30, 42);
            this.keepSummary_cbx.Name = "keepSummary_cbx";
            this.keepSummary_cbx.Size = new System.Drawing.Size(286, 17);
            this.keepSummary_cbx.TabIndex = 10;
            this.keepSummary_cbx.Text = "Keep file summary (keep meta data such as Author etc)";
            this.keepSummary_cbx.UseVisualStyleBackColor = true;
            // 
            // continueOnError_cbx
            // 
            this.continueOnError_cbx.AutoSize = true;
            this.continueOnError_cbx.Checked = true;
            this.continueOnError_cbx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.continueOnError_cbx.Location = new System.Drawing.Point(30, 65);
            this.continueOnError_cbx.Name = "continueOnError_cbx";
            this.continueOnError_cbx.Size = new System.Drawing.Size(338, 17);
            this.continueOnError_cbx.TabIndex = 11;
            this.continueOnError_cbx.Text = "Continue on error (continue to migrate the next item on exceptions)";
            this.continueOnError_cbx.UseVisualStyleBackColor = true;
            // 
            // showLog_cbx
            // 
            this.showLog_cbx.AutoSize = true;
            this.showLog_cbx.Checked = true;
            this.showLog_cbx.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showLog_cbx.Location = new System.Drawing.Point(30, 88);
            this.showLog_cbx.Name = "showLog_cbx";
            this.showLog_cbx.Size = new System.Drawing.Size(70, 17);
            this.showLog_cbx.TabIndex = 12;
            this.showLog_cbx.Text = "Show log";
            this.showLog_cbx.UseVisualStyleBackColor = true;
            // 
            // connectToSite_btn
            // 
            this.connectToSite_btn.Location = new System.Drawing.Point(522, 56);
            this.connectToSite_btn.Name = "connectToSite_btn";
            this.connectToSite_btn.Size = new System.Drawing.Size(96, 25);
            this.connectToSite_btn.TabIndex = 13;
            this.connectToSite_btn.Text = "Connect";
            this.connectToSite_btn.UseVisualStyleBackColor = true;
            this.connectToSite_btn.Click += new System.EventHandler(this.connectToSite_btn_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(360, 105);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(109, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Content Types found:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rootFolder_cbox);
            this.groupBox1.Controls.Add(this.runParallel_checkBox);
            this.groupBox1.Controls.Add(this.keepIdentity_cbx);
            this.groupBox1.Controls.Add(this.keepSummary_cbx);
            this.groupBox1.Controls.Add(this.continueOnError_cbx);
            this.groupBox1.Controls.Add(this.showLog_cbx);
            this.groupBox1.Location = new System.Drawing.Point(11, 285);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(594, 161);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced Settings";
            // 
            // rootFolder_cbox
            // 
            this.rootFolder_cbox.AutoSize = true;
            this.rootFolder_cbox.Location = new System.Drawing.Point(30, 133);
            this.rootFolder_cbox.Name = "rootFolder_cbox";
            this.rootFolder_cbox.Size = new System.Drawing.Size(253, 17);
            this.rootFolder_cbox.TabIndex = 14;
            this.rootFolder_cbox.Text = "Create a subfolder for each Virtual Path Provider";
            this.rootFolder_cbox.UseVisualStyleBackColor = true;
            // 
            // runParallel_checkBox
            // 
            this.runParallel_checkBox.AutoSize = true;
            this.runParallel_checkBox.Checked = true;
            this.runParallel_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.runParallel_checkBox.Location = new System.Drawing.Point(30, 110);
            this.runParallel_checkBox.Name = "runParallel_checkBox";
            this.runParallel_checkBox.Size = new System.Drawing.Size(121, 17);
            this.runParallel_checkBox.TabIndex = 13;
            this.runParallel_checkBox.Text = "Use multiple threads";
            this.runParallel_checkBox.UseVisualStyleBackColor = true;
            // 
            // browseFolder
            // 
            this.browseFolder.Location = new System.Drawing.Point(624, 30);
            this.browseFolder.Name = "browseFolder";
            this.browseFolder.Size = new System.Drawing.Size(33, 20);
            this.browseFolder.TabIndex = 16;
            this.browseFolder.Text = "..";
            this.browseFolder.UseVisualStyleBackColor = true;
            this.browseFolder.Click += new System.EventHandler(this.browseFolder_Click);
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // vpps_lbx
            // 
            this.vpps_lbx.FormattingEnabled = true;
            this.vpps_lbx.Location = new System.Drawing.Point(11, 125);
            this.vpps_lbx.Name = "vpps_lbx";
            this.vpps_lbx.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.vpps_lbx.Size = new System.Drawing.Size(332, 124);
            this.vpps_lbx.TabIndex = 17;
            this.vpps_lbx.Click += new System.EventHandler(this.vpps_lbx_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(557, 774);
            this.progressBar1.MarqueeAnimationSpeed = 0;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(100, 21);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 18;
            // 
            // Converter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 802);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.vpps_lbx);
            this.Controls.Add(this.browseFolder);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.connectToSite_btn);
            this.Controls.Add(this.regFileData_lbx);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.status_txt);
            this.Controls.Add(this.start_btn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.sitePath_txt);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Converter";
            this.Text = "Virtual Path Provider Migration Tool";
            this.Load += new System.EventHandler(this.Converter_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox sitePath_txt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button start_btn;
        private System.Windows.Forms.TextBox status_txt;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox regFileData_lbx;
        private System.Windows.Forms.CheckBox keepIdentity_cbx;
        private System.Windows.Forms.CheckBox keepSummary_cbx;
        private System.Windows.Forms.CheckBox continueOnError_cbx;
        private System.Windows.Forms.CheckBox showLog_cbx;
        private System.Windows.Forms.Button connectToSite_btn;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button browseFolder;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.CheckedListBox vpps_lbx;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.CheckBox runParallel_checkBox;
        private System.Windows.Forms.CheckBox rootFolder_cbox;
    }
}
