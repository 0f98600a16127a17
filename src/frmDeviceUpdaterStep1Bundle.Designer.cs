namespace DeviceUpdater
{
    partial class frmDeviceUpdaterStep1Bundle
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDeviceUpdaterStep1Bundle));
            this.Button1 = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.labelInstruction2 = new System.Windows.Forms.Label();
            this.labelInstruction3 = new System.Windows.Forms.Label();
            this.labelInstruction1 = new System.Windows.Forms.Label();
            this.labelHeader = new System.Windows.Forms.Label();
            this.chkMouse = new System.Windows.Forms.CheckBox();
            this.chkDock = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Button1
            // 
            this.Button1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.Button1, "Button1");
            this.Button1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.Button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.Button1.ForeColor = System.Drawing.Color.White;
            this.Button1.Name = "Button1";
            this.Button1.UseVisualStyleBackColor = false;
            this.Button1.MouseLeave += new System.EventHandler(this.Button1_MouseLeave);
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            this.Button1.MouseHover += new System.EventHandler(this.Button1_MouseHover);
            // 
            // ButtonClose
            // 
            this.ButtonClose.BackgroundImage = global::DeviceUpdater.Properties.Resources.Close;
            resources.ApplyResources(this.ButtonClose, "ButtonClose");
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // labelInstruction2
            // 
            this.labelInstruction2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction2, "labelInstruction2");
            this.labelInstruction2.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction2.Name = "labelInstruction2";
            this.labelInstruction2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelInstruction5_MouseMove);
            this.labelInstruction2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.labelInstruction5_MouseDown);
            // 
            // labelInstruction3
            // 
            this.labelInstruction3.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction3, "labelInstruction3");
            this.labelInstruction3.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction3.Name = "labelInstruction3";
            this.labelInstruction3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label1_MouseMove);
            this.labelInstruction3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label1_MouseDown);
            // 
            // labelInstruction1
            // 
            this.labelInstruction1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction1, "labelInstruction1");
            this.labelInstruction1.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction1.Name = "labelInstruction1";
            this.labelInstruction1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label2_MouseMove);
            this.labelInstruction1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label2_MouseDown);
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.ForeColor = System.Drawing.Color.Lime;
            this.labelHeader.Name = "labelHeader";
            // 
            // chkMouse
            // 
            resources.ApplyResources(this.chkMouse, "chkMouse");
            this.chkMouse.BackColor = System.Drawing.Color.Transparent;
            this.chkMouse.ForeColor = System.Drawing.Color.Silver;
            this.chkMouse.Name = "chkMouse";
            this.chkMouse.UseVisualStyleBackColor = false;
            // 
            // chkDock
            // 
            resources.ApplyResources(this.chkDock, "chkDock");
            this.chkDock.BackColor = System.Drawing.Color.Transparent;
            this.chkDock.ForeColor = System.Drawing.Color.Silver;
            this.chkDock.Name = "chkDock";
            this.chkDock.UseVisualStyleBackColor = false;
            // 
            // frmDeviceUpdaterStep1Bundle
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DeviceUpdater.Properties.Resources.razerbladeBG;
            this.Controls.Add(this.chkDock);
            this.Controls.Add(this.chkMouse);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelInstruction1);
            this.Controls.Add(this.labelInstruction3);
            this.Controls.Add(this.labelInstruction2);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.Button1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDeviceUpdaterStep1Bundle";
            this.TransparencyKey = System.Drawing.Color.DeepPink;
            this.Load += new System.EventHandler(this.frmDeviceUpdaterStep1_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmStep1_Paint);
            this.Shown += new System.EventHandler(this.frmDeviceUpdaterStep1_Shown);
            this.Click += new System.EventHandler(this.frmDeviceUpdaterStep1_Click);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep1_MouseDown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDeviceUpdaterStep1_FormClosing);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep1_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.Button ButtonClose;
        private System.Windows.Forms.Label labelInstruction2;
        private System.Windows.Forms.Label labelInstruction3;
        private System.Windows.Forms.Label labelInstruction1;
        public System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.CheckBox chkMouse;
        private System.Windows.Forms.CheckBox chkDock;
    }
}
