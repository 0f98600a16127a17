namespace DeviceUpdater
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
	using System.Resources;

    internal partial class frmDeviceUpdaterMain : System.Windows.Forms.Form
    {
		private System.ComponentModel.IContainer components;

		protected System.Windows.Forms.Button btnUpdate;
		protected System.Windows.Forms.Button btnClose; 
		protected Label lblUpdateStatus;
        protected Label dbgLabelUpdaterStatus;
        protected System.Windows.Forms.Button btnExit;
        protected Label lblDeviceInfo;
        protected Label lblDeviceInfo1;

        private Label labelWaitingForBootloader;
        private Label labelPleaseReconnect;
        private Label labelUpdateCancelled;
        private Label labelNoIxtelinDetected;
        private Label labelDetected;
        private Label labelIxtelin;
        private Label labelBootloaderDetected;
        private Label labelWaitingForDriver;
        private Label labelCheckingFirmwareVersion;
        private Label labelEnteringBootloader;
        private Label labelErasingFlash;
        private Label labelUpdateInProgress;
        private Label labelProcessingFirmwareData;
        private Label labelUpdatingFirmware;
        private Label labelVerifyingFirmware;
        private Label labelUpdateCompleted;
        private Label labelUpdateFailed;
        private Label labelFinish;
        private Label labelDeviceHasTargetFirmware;
        private Label labelDeviceHasTargetFW;
        private Label labelCurrentVersion;
        private Label labelNewVersion;

		protected override void Dispose(bool disposing)
		{
            if (disposing && components != null)
            {
                components.Dispose();
            }
			base.Dispose(disposing);
		}

        public Label labelHeader;
        private CustomProgressBar.CustomProgressBar customProgressBar;
        private Label labelFailFirstTry;
        private Label labelFailSecondTry;
        private Label labelDeviceHasNewerVersion;


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::DeviceUpdater.frmDeviceUpdaterMain));
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblUpdateStatus = new System.Windows.Forms.Label();
            this.dbgLabelUpdaterStatus = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.Button();
            this.lblDeviceInfo = new System.Windows.Forms.Label();
            this.lblDeviceInfo1 = new System.Windows.Forms.Label();
            this.labelWaitingForBootloader = new System.Windows.Forms.Label();
            this.labelPleaseReconnect = new System.Windows.Forms.Label();
            this.labelUpdateCancelled = new System.Windows.Forms.Label();
            this.labelNoIxtelinDetected = new System.Windows.Forms.Label();
            this.labelDetected = new System.Windows.Forms.Label();
            this.labelIxtelin = new System.Windows.Forms.Label();
            this.labelBootloaderDetected = new System.Windows.Forms.Label();
            this.labelWaitingForDriver = new System.Windows.Forms.Label();
            this.labelCheckingFirmwareVersion = new System.Windows.Forms.Label();
            this.labelEnteringBootloader = new System.Windows.Forms.Label();
            this.labelErasingFlash = new System.Windows.Forms.Label();
            this.labelUpdateInProgress = new System.Windows.Forms.Label();
            this.labelProcessingFirmwareData = new System.Windows.Forms.Label();
            this.labelUpdatingFirmware = new System.Windows.Forms.Label();
            this.labelVerifyingFirmware = new System.Windows.Forms.Label();
            this.labelUpdateCompleted = new System.Windows.Forms.Label();
            this.labelUpdateFailed = new System.Windows.Forms.Label();
            this.labelFinish = new System.Windows.Forms.Label();
            this.labelDeviceHasTargetFirmware = new System.Windows.Forms.Label();
            this.labelDeviceHasTargetFW = new System.Windows.Forms.Label();
            this.labelCurrentVersion = new System.Windows.Forms.Label();
            this.labelNewVersion = new System.Windows.Forms.Label();
            this.labelHeader = new System.Windows.Forms.Label();
            this.customProgressBar = new CustomProgressBar.CustomProgressBar();
            this.labelFailFirstTry = new System.Windows.Forms.Label();
            this.labelFailSecondTry = new System.Windows.Forms.Label();
            this.labelDeviceHasNewerVersion = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.btnUpdate, "btnUpdate");
            this.btnUpdate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUpdate.ForeColor = System.Drawing.Color.Silver;
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.UseVisualStyleBackColor = false;
            this.btnUpdate.Click += new System.EventHandler(this.ButtonUpdate_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.DimGray;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // lblUpdateStatus
            // 
            this.lblUpdateStatus.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblUpdateStatus, "lblUpdateStatus");
            this.lblUpdateStatus.ForeColor = System.Drawing.Color.LightGray;
            this.lblUpdateStatus.Name = "lblUpdateStatus";
            // 
            // dbgLabelUpdaterStatus
            // 
            this.dbgLabelUpdaterStatus.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.dbgLabelUpdaterStatus, "dbgLabelUpdaterStatus");
            this.dbgLabelUpdaterStatus.ForeColor = System.Drawing.Color.Fuchsia;
            this.dbgLabelUpdaterStatus.Name = "dbgLabelUpdaterStatus";
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExit.ForeColor = System.Drawing.Color.Silver;
            this.btnExit.Name = "btnExit";
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.MouseLeave += new System.EventHandler(this.btnExit_MouseLeave);
            this.btnExit.Click += new System.EventHandler(this.ButtonNext_Click);
            this.btnExit.MouseHover += new System.EventHandler(this.btnExit_MouseHover);
            // 
            // lblDeviceInfo
            // 
            this.lblDeviceInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDeviceInfo, "lblDeviceInfo");
            this.lblDeviceInfo.ForeColor = System.Drawing.Color.Black;
            this.lblDeviceInfo.Name = "lblDeviceInfo";
            // 
            // lblDeviceInfo1
            // 
            this.lblDeviceInfo1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDeviceInfo1, "lblDeviceInfo1");
            this.lblDeviceInfo1.ForeColor = System.Drawing.Color.LightGray;
            this.lblDeviceInfo1.Name = "lblDeviceInfo1";
            // 
            // labelWaitingForBootloader
            // 
            this.labelWaitingForBootloader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelWaitingForBootloader, "labelWaitingForBootloader");
            this.labelWaitingForBootloader.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelWaitingForBootloader.Name = "labelWaitingForBootloader";
            // 
            // labelPleaseReconnect
            // 
            this.labelPleaseReconnect.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelPleaseReconnect, "labelPleaseReconnect");
            this.labelPleaseReconnect.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelPleaseReconnect.Name = "labelPleaseReconnect";
            // 
            // labelUpdateCancelled
            // 
            this.labelUpdateCancelled.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelUpdateCancelled, "labelUpdateCancelled");
            this.labelUpdateCancelled.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelUpdateCancelled.Name = "labelUpdateCancelled";
            // 
            // labelNoIxtelinDetected
            // 
            this.labelNoIxtelinDetected.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelNoIxtelinDetected, "labelNoIxtelinDetected");
            this.labelNoIxtelinDetected.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelNoIxtelinDetected.Name = "labelNoIxtelinDetected";
            // 
            // labelDetected
            // 
            this.labelDetected.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelDetected, "labelDetected");
            this.labelDetected.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelDetected.Name = "labelDetected";
            // 
            // labelIxtelin
            // 
            this.labelIxtelin.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelIxtelin, "labelIxtelin");
            this.labelIxtelin.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelIxtelin.Name = "labelIxtelin";
            // 
            // labelBootloaderDetected
            // 
            this.labelBootloaderDetected.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelBootloaderDetected, "labelBootloaderDetected");
            this.labelBootloaderDetected.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelBootloaderDetected.Name = "labelBootloaderDetected";
            // 
            // labelWaitingForDriver
            // 
            this.labelWaitingForDriver.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelWaitingForDriver, "labelWaitingForDriver");
            this.labelWaitingForDriver.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelWaitingForDriver.Name = "labelWaitingForDriver";
            // 
            // labelCheckingFirmwareVersion
            // 
            this.labelCheckingFirmwareVersion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelCheckingFirmwareVersion, "labelCheckingFirmwareVersion");
            this.labelCheckingFirmwareVersion.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelCheckingFirmwareVersion.Name = "labelCheckingFirmwareVersion";
            // 
            // labelEnteringBootloader
            // 
            this.labelEnteringBootloader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelEnteringBootloader, "labelEnteringBootloader");
            this.labelEnteringBootloader.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelEnteringBootloader.Name = "labelEnteringBootloader";
            // 
            // labelErasingFlash
            // 
            this.labelErasingFlash.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelErasingFlash, "labelErasingFlash");
            this.labelErasingFlash.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelErasingFlash.Name = "labelErasingFlash";
            // 
            // labelUpdateInProgress
            // 
            this.labelUpdateInProgress.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelUpdateInProgress, "labelUpdateInProgress");
            this.labelUpdateInProgress.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelUpdateInProgress.Name = "labelUpdateInProgress";
            // 
            // labelProcessingFirmwareData
            // 
            this.labelProcessingFirmwareData.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelProcessingFirmwareData, "labelProcessingFirmwareData");
            this.labelProcessingFirmwareData.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelProcessingFirmwareData.Name = "labelProcessingFirmwareData";
            // 
            // labelUpdatingFirmware
            // 
            this.labelUpdatingFirmware.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelUpdatingFirmware, "labelUpdatingFirmware");
            this.labelUpdatingFirmware.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelUpdatingFirmware.Name = "labelUpdatingFirmware";
            // 
            // labelVerifyingFirmware
            // 
            this.labelVerifyingFirmware.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelVerifyingFirmware, "labelVerifyingFirmware");
            this.labelVerifyingFirmware.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelVerifyingFirmware.Name = "labelVerifyingFirmware";
            // 
            // labelUpdateCompleted
            // 
            this.labelUpdateCompleted.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelUpdateCompleted, "labelUpdateCompleted");
            this.labelUpdateCompleted.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelUpdateCompleted.Name = "labelUpdateCompleted";
            // 
            // labelUpdateFailed
            // 
            this.labelUpdateFailed.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelUpdateFailed, "labelUpdateFailed");
            this.labelUpdateFailed.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelUpdateFailed.Name = "labelUpdateFailed";
            // 
            // labelFinish
            // 
            this.labelFinish.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelFinish, "labelFinish");
            this.labelFinish.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelFinish.Name = "labelFinish";
            // 
            // labelDeviceHasTargetFirmware
            // 
            this.labelDeviceHasTargetFirmware.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelDeviceHasTargetFirmware, "labelDeviceHasTargetFirmware");
            this.labelDeviceHasTargetFirmware.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelDeviceHasTargetFirmware.Name = "labelDeviceHasTargetFirmware";
            // 
            // labelDeviceHasTargetFW
            // 
            this.labelDeviceHasTargetFW.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelDeviceHasTargetFW, "labelDeviceHasTargetFW");
            this.labelDeviceHasTargetFW.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelDeviceHasTargetFW.Name = "labelDeviceHasTargetFW";
            // 
            // labelCurrentVersion
            // 
            this.labelCurrentVersion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelCurrentVersion, "labelCurrentVersion");
            this.labelCurrentVersion.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelCurrentVersion.Name = "labelCurrentVersion";
            // 
            // labelNewVersion
            // 
            this.labelNewVersion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelNewVersion, "labelNewVersion");
            this.labelNewVersion.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelNewVersion.Name = "labelNewVersion";
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.ForeColor = System.Drawing.Color.Lime;
            this.labelHeader.Name = "labelHeader";
            // 
            // customProgressBar
            // 
            this.customProgressBar.BackColor = System.Drawing.Color.DarkSlateGray;
            this.customProgressBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.customProgressBar.ForeColor = System.Drawing.Color.White;
            resources.ApplyResources(this.customProgressBar, "customProgressBar");
            this.customProgressBar.Maximum = 100;
            this.customProgressBar.Minimum = 0;
            this.customProgressBar.Name = "customProgressBar";
            this.customProgressBar.ProgressBarBorderColor = System.Drawing.Color.DarkSlateGray;
            this.customProgressBar.ProgressBarColor = System.Drawing.Color.DodgerBlue;
            this.customProgressBar.ProgressFont = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.customProgressBar.Value = 0;
            this.customProgressBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.customProgressBar_MouseMove);
            this.customProgressBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.customProgressBar_MouseDown);
            // 
            // labelFailFirstTry
            // 
            this.labelFailFirstTry.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelFailFirstTry, "labelFailFirstTry");
            this.labelFailFirstTry.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelFailFirstTry.Name = "labelFailFirstTry";
            // 
            // labelFailSecondTry
            // 
            this.labelFailSecondTry.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelFailSecondTry, "labelFailSecondTry");
            this.labelFailSecondTry.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelFailSecondTry.Name = "labelFailSecondTry";
            // 
            // labelDeviceHasNewerVersion
            // 
            this.labelDeviceHasNewerVersion.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelDeviceHasNewerVersion, "labelDeviceHasNewerVersion");
            this.labelDeviceHasNewerVersion.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelDeviceHasNewerVersion.Name = "labelDeviceHasNewerVersion";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.BackgroundImage = global::DeviceUpdater.Properties.Resources.razerbladeBG;
            this.Controls.Add(this.labelDeviceHasNewerVersion);
            this.Controls.Add(this.labelFailSecondTry);
            this.Controls.Add(this.labelFailFirstTry);
            this.Controls.Add(this.customProgressBar);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelNewVersion);
            this.Controls.Add(this.labelCurrentVersion);
            this.Controls.Add(this.labelDeviceHasTargetFW);
            this.Controls.Add(this.labelDeviceHasTargetFirmware);
            this.Controls.Add(this.labelFinish);
            this.Controls.Add(this.labelUpdateFailed);
            this.Controls.Add(this.labelUpdateCompleted);
            this.Controls.Add(this.labelVerifyingFirmware);
            this.Controls.Add(this.labelUpdatingFirmware);
            this.Controls.Add(this.labelProcessingFirmwareData);
            this.Controls.Add(this.labelUpdateInProgress);
            this.Controls.Add(this.labelErasingFlash);
            this.Controls.Add(this.labelEnteringBootloader);
            this.Controls.Add(this.labelCheckingFirmwareVersion);
            this.Controls.Add(this.labelWaitingForDriver);
            this.Controls.Add(this.labelBootloaderDetected);
            this.Controls.Add(this.labelIxtelin);
            this.Controls.Add(this.labelDetected);
            this.Controls.Add(this.labelNoIxtelinDetected);
            this.Controls.Add(this.labelUpdateCancelled);
            this.Controls.Add(this.labelPleaseReconnect);
            this.Controls.Add(this.labelWaitingForBootloader);
            this.Controls.Add(this.lblDeviceInfo1);
            this.Controls.Add(this.lblDeviceInfo);
            this.Controls.Add(this.dbgLabelUpdaterStatus);
            this.Controls.Add(this.lblUpdateStatus);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnUpdate);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "frmDeviceUpdaterMain";
            this.TransparencyKey = System.Drawing.Color.DeepPink;
            this.Load += new System.EventHandler(this.Form_DeviceUpdater_Load);
            this.Click += new System.EventHandler(this.frmDeviceUpdaterMain_Click);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmDeviceUpdaterMain_MouseDown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDeviceUpdaterMain_FormClosing);
            this.ResumeLayout(false);

        }
    }
}
