namespace FileBackupRestoreConfiguration
{
    partial class FileBackupRestoreConfigDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileBackupRestoreConfigDlg));
            this.btnBrowseBackup = new System.Windows.Forms.Button();
            this.txtBoxRootPath = new System.Windows.Forms.TextBox();
            this.btnApply = new System.Windows.Forms.Button();
            this.labelServicePort = new System.Windows.Forms.Label();
            this.labelRootFolder = new System.Windows.Forms.Label();
            this.txtBoxIntPort = new System.Windows.Forms.TextBox();
            this.labelVersion = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnBrowseBackup
            // 
            this.btnBrowseBackup.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnBrowseBackup.Location = new System.Drawing.Point(556, 20);
            this.btnBrowseBackup.Margin = new System.Windows.Forms.Padding(4);
            this.btnBrowseBackup.Name = "btnBrowseBackup";
            this.btnBrowseBackup.Size = new System.Drawing.Size(112, 32);
            this.btnBrowseBackup.TabIndex = 1;
            this.btnBrowseBackup.Text = "Browse";
            this.btnBrowseBackup.UseVisualStyleBackColor = true;
            this.btnBrowseBackup.Click += new System.EventHandler(this.BrowseRootPath_Click);
            // 
            // txtBoxRootPath
            // 
            this.txtBoxRootPath.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.txtBoxRootPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBoxRootPath.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.txtBoxRootPath.Location = new System.Drawing.Point(145, 23);
            this.txtBoxRootPath.Margin = new System.Windows.Forms.Padding(4);
            this.txtBoxRootPath.Name = "txtBoxRootPath";
            this.txtBoxRootPath.ReadOnly = true;
            this.txtBoxRootPath.Size = new System.Drawing.Size(403, 28);
            this.txtBoxRootPath.TabIndex = 0;
            this.txtBoxRootPath.Text = "D:\\BackUpFolder";
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(556, 115);
            this.btnApply.Margin = new System.Windows.Forms.Padding(4);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(112, 32);
            this.btnApply.TabIndex = 4;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.Apply_Click);
            // 
            // labelServicePort
            // 
            this.labelServicePort.AutoSize = true;
            this.labelServicePort.Location = new System.Drawing.Point(19, 75);
            this.labelServicePort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelServicePort.Name = "labelServicePort";
            this.labelServicePort.Size = new System.Drawing.Size(146, 24);
            this.labelServicePort.TabIndex = 4;
            this.labelServicePort.Text = "Service Port No.";
            // 
            // labelRootFolder
            // 
            this.labelRootFolder.AutoSize = true;
            this.labelRootFolder.Location = new System.Drawing.Point(19, 23);
            this.labelRootFolder.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelRootFolder.Name = "labelRootFolder";
            this.labelRootFolder.Size = new System.Drawing.Size(91, 24);
            this.labelRootFolder.TabIndex = 4;
            this.labelRootFolder.Text = "Root Path";
            // 
            // txtBoxIntPort
            // 
            this.txtBoxIntPort.Location = new System.Drawing.Point(145, 75);
            this.txtBoxIntPort.Margin = new System.Windows.Forms.Padding(4);
            this.txtBoxIntPort.Name = "txtBoxIntPort";
            this.txtBoxIntPort.Size = new System.Drawing.Size(118, 28);
            this.txtBoxIntPort.TabIndex = 2;
            this.txtBoxIntPort.Text = "8888";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(19, 125);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(45, 24);
            this.labelVersion.TabIndex = 5;
            this.labelVersion.Text = "Ver:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(429, 116);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(112, 32);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // FileBackupRestoreConfigDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 22F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(673, 152);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelRootFolder);
            this.Controls.Add(this.labelServicePort);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.txtBoxIntPort);
            this.Controls.Add(this.txtBoxRootPath);
            this.Controls.Add(this.btnBrowseBackup);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(1000, 1000);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "FileBackupRestoreConfigDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelreRel File Service Configuration";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnBrowseBackup;
        private System.Windows.Forms.TextBox txtBoxRootPath;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Label labelServicePort;
        private System.Windows.Forms.Label labelRootFolder;
        private System.Windows.Forms.TextBox txtBoxIntPort;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Button buttonCancel;
    }
}
