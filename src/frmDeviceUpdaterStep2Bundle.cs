/*
 * Shows a borderless window, cut to the shape of its background bitmap, between the two devices of
 * a bundle. The product name and image fill in its texts and panel. The constructor scales the
 * background to the screen DPI and builds the window region from it. Mouse handlers on the form,
 * its labels and its panel drag the window. Next sets Common.IsSecondBundle, rebuilds
 * Common.updateInfo from the dongle, clears Common.IsExiting and closes. The close button, and any
 * other close while IsExiting is still set, calls Common.ReviveSysTray and exits the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using CustomShapedFormRegion;
using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater
{
    /// <summary>
    /// Screen between the two devices of a bundle: the first device is done, connect the second
    /// one (the dock). Its Next points Common.updateInfo at the second device.
    /// </summary>
    public class frmDeviceUpdaterStep2Bundle : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.Button ButtonClose;
        private System.Windows.Forms.Label labelInstruction1;
        private System.Windows.Forms.Label labelInstruction2;
        private System.Windows.Forms.Label labelInstruction3;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Label labelHeader;

        /// <summary>
        /// Position of the last mouse press, relative to the control that got it. MouseMove moves
        /// the window by the pointer's offset from this point, which brings the pointer back onto
        /// it: a press at (10,20) and a move to (15,18) shift the window by (+5,-2).
        /// </summary>
        private Point lastPoint = new Point();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources loads each control's layout and text from the form's resources, so the
        /// label texts that the constructor formats come from here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDeviceUpdaterStep2Bundle));
            this.Button1 = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.labelInstruction1 = new System.Windows.Forms.Label();
            this.labelInstruction2 = new System.Windows.Forms.Label();
            this.labelInstruction3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelHeader = new System.Windows.Forms.Label();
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
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // ButtonClose
            // 
            this.ButtonClose.BackgroundImage = global::DeviceUpdater.Properties.Resources.Close;
            resources.ApplyResources(this.ButtonClose, "ButtonClose");
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // labelInstruction1
            // 
            this.labelInstruction1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction1, "labelInstruction1");
            this.labelInstruction1.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction1.Name = "labelInstruction1";
            this.labelInstruction1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.labelInstruction1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            // 
            // labelInstruction2
            // 
            this.labelInstruction2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction2, "labelInstruction2");
            this.labelInstruction2.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction2.Name = "labelInstruction2";
            this.labelInstruction2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.labelInstruction2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            // 
            // labelInstruction3
            // 
            this.labelInstruction3.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction3, "labelInstruction3");
            this.labelInstruction3.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction3.Name = "labelInstruction3";
            this.labelInstruction3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.labelInstruction3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::DeviceUpdater.Properties.Resources.Mamba2012;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.ForeColor = System.Drawing.Color.Lime;
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.labelHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            // 
            // frmDeviceUpdaterStep2Bundle
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DeviceUpdater.Properties.Resources.razerbladeBG;
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelInstruction1);
            this.Controls.Add(this.labelInstruction2);
            this.Controls.Add(this.labelInstruction3);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.Button1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDeviceUpdaterStep2Bundle";
            this.TransparencyKey = System.Drawing.Color.DeepPink;
            this.Load += new System.EventHandler(this.frmDeviceUpdaterStep2Bundle_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmStep2_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmStep2_MouseMove);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDeviceUpdaterStep2Bundle_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmDeviceUpdaterStep2Bundle(string productName, Image productImage)
        {
            // Must come first: the background image, the label templates and the handler hookups
            // all come from InitializeComponent.
            InitializeComponent();

            // DpiX of the window's own device context picks the background size; the region is
            // taken from the resized bitmap so the shape matches the window.
            Graphics g = Graphics.FromHwnd(Handle);
            Size newSize = BitmapToRegion.GetNewSize((int)g.DpiX);
            g.Dispose();
            Bitmap newBackground = new Bitmap(BackgroundImage, newSize);

            FormBorderStyle = FormBorderStyle.None;
            Width = newBackground.Width;
            Height = newBackground.Height;
            // With White and 100, pixels close to white fall outside the window. As RulesTests
            // shows, white and (240,240,240) are cut out while (200,200,200) stays.
            Region = BitmapToRegion.getRegionFast(newBackground, Color.White, 100);
            newBackground.Dispose();

            panel1.BackgroundImage = productImage;
            // The header takes the product name as a prefix to its resource text rather than
            // through a {0} template.
            labelHeader.Text = productName + labelHeader.Text;
            // The resource texts are format templates with {0} for the product name.
            labelInstruction1.Text = string.Format(labelInstruction1.Text, productName);
            labelInstruction2.Text = string.Format(labelInstruction2.Text, productName);
            labelInstruction3.Text = string.Format(labelInstruction3.Text, productName);
            Text = labelHeader.Text;
        }

        /// <summary>
        /// Draws a 3-pixel lime frame on the window edge; Width - 1 and Height - 1 keep the right
        /// and bottom lines inside the client area.
        /// </summary>
        private void frmStep2_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Brushes.Lime);
            pen.Width = 3.0F;
            Graphics g = Graphics.FromHwnd(Handle);
            g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            g.Dispose();
            pen.Dispose();
        }

        #region dragging
        private void frmStep2_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(string.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            lastPoint = new Point(e.X, e.Y);
        }

        private void frmStep2_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a held left button drags; other moves just pass.
            if (e.Button == MouseButtons.Left)
            {
                this.Left += e.X - lastPoint.X;
                this.Top += e.Y - lastPoint.Y;
            }
        }
        #endregion

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            // Called before Application.Exit so it runs while the application is still up.
            Common.ReviveSysTray();
            Application.Exit();
        }

        /// <summary>
        /// Moves on to the second device: Common.updateInfo gets the dongle's IDs and keeps the
        /// product name, firmware versions, packet and page size of the current info.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            // Set before updateInfo is replaced, marking that the second device of the bundle is
            // next.
            Common.IsSecondBundle = true;

            // The first device's info is kept only to copy its product name, firmware versions,
            // data packet size and page size into the new one.
            UpdateInfo old = Common.updateInfo;
            DLL_Interface dongle = new DeviceDLL.DLL_DeviceDongle();
            Common.updateInfo = new UpdateInfo(dongle.GetVID(), dongle.GetPID(), dongle.GetBLVID(), dongle.GetBLPID(), String.Empty,
                old.GetProductName(), old.GetFirmwareVersion(), old.GetDataPacketSize(), old.GetPageSize(), false, false);
            // The version to install is the firmware version of the first device's info, carried
            // over unchanged.
            Common.updateInfo.SetUpdateFirmwareVersion(old.GetFirmwareVersion());
            Common.updateInfo.SetOldFirmwareVersion(old.GetOldFirmwareVersion());

            // Cleared so FormClosing treats this close as moving on rather than cancelling.
            Common.IsExiting = false;
            // With IsExiting now false, FormClosing skips the exit path and this close only ends
            // the screen.
            Close();
        }

        private void frmDeviceUpdaterStep2Bundle_Load(object sender, EventArgs e)
        {
            BringToFront();
        }

        private void frmDeviceUpdaterStep2Bundle_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close while IsExiting is set takes the cancel path; a close by Application.Exit
            // is that exit already.
            if (Common.IsExiting == true && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                // ButtonClose_Click calls Application.Exit, which closes this form again with
                // ApplicationExitCall; the condition skips that second close, so the handler does
                // not run twice.
                ButtonClose_Click(sender, e);
            }
        }
    }
}
