/*
 * Builds the wizard's closing screen as a borderless window cut to the shape of its background.
 * Either constructor runs InitializeComponent, then sizes the window to the background scaled for
 * the screen DPI and clips away near-white pixels. The product-name constructor always clips and
 * keeps the default look, while the theme constructor restyles through ChangeTheme first and clips
 * only when TrimBorders is set. MouseDown and MouseMove on the form and both labels drag the
 * window. The close button, or a close that Common.IsExiting marks as cancelling, exits the
 * application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using CustomShapedFormRegion;

namespace DeviceUpdater
{
    /// <summary>
    /// Last screen of the update wizard: the completion text and a Finish button. Closing it with
    /// Finish lets the application context run out of forms, which ends the program.
    /// </summary>
    public class frmDeviceUpdaterFinish : Form
    {
        /// <summary>
        /// Set before construction; any non-empty value replaces the completion text.
        /// </summary>
        public static string LastInstruction = String.Empty;

        /// <summary>
        /// Stays null here because InitializeComponent adds no component to it, so Dispose only
        /// passes through to the base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.Button ButtonClose;
        public System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label labelCompleted;

        /// <summary>
        /// Cursor position at the last MouseDown, relative to the control that got it; the form and
        /// both labels share these handlers, so each drag measures against the control it started
        /// on.
        /// </summary>
        Point lastPoint;
        /// <summary>
        /// Set only by ChangeTheme; while it is true the paint handler draws no outline.
        /// </summary>
        bool changedTheme;
        Theme myTheme;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDeviceUpdaterFinish));
            this.Button1 = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelCompleted = new System.Windows.Forms.Label();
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
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.ForeColor = System.Drawing.Color.Lime;
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseMove);
            this.labelHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseDown);
            // 
            // labelCompleted
            // 
            this.labelCompleted.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelCompleted, "labelCompleted");
            this.labelCompleted.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelCompleted.Name = "labelCompleted";
            this.labelCompleted.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseMove);
            this.labelCompleted.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseDown);
            // 
            // frmDeviceUpdaterFinish
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DeviceUpdater.Properties.Resources.razerbladeBG;
            this.Controls.Add(this.labelCompleted);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.Button1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDeviceUpdaterFinish";
            this.TransparencyKey = System.Drawing.Color.DeepPink;
            this.Load += new System.EventHandler(this.frmDeviceUpdaterFinish_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmFinish_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmFinish_MouseMove);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDeviceUpdaterFinish_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmDeviceUpdaterFinish(string productName)
        {
            InitializeComponent();

            // Reading this.Handle creates the window so the DPI can be read before it is shown; the
            // form takes the size of the background scaled for that DPI, and its shape from that
            // bitmap with near-white pixels left out.
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);
            // At 96 dpi the form is 500 by 400; at 144 dpi both sides grow by half, to 750 by 600.
            Size newSize = BitmapToRegion.GetNewSize((int)formGraphics.DpiX);
            formGraphics.Dispose();
            Bitmap newBackground = new Bitmap(this.BackgroundImage, newSize);

            this.FormBorderStyle = FormBorderStyle.None;
            this.Width = newBackground.Width;
            this.Height = newBackground.Height;
            // A pixel stays when its red, green and blue differ from white by more than 100 in
            // total: (240,240,240) differs by 45 and is cut away, while (200,200,200) differs by
            // 165 and is kept.
            this.Region = BitmapToRegion.getRegionFast(newBackground, System.Drawing.Color.White, 100);
            // The region is made of rectangles unioned from the pixels, so the scaled bitmap can
            // be released once the region exists.
            newBackground.Dispose();

            // Checked after InitializeComponent, so the chosen text overwrites the resource text.
            if (LastInstruction.Equals(String.Empty) == false)
            {
                this.labelCompleted.Text = LastInstruction;
            }

            // The resource text holds only the suffix, so the product name goes in front of it.
            this.labelHeader.Text = productName + this.labelHeader.Text;
            this.Text = this.labelHeader.Text;
        }

        public frmDeviceUpdaterFinish(Theme theme)
        {
            InitializeComponent();

            // Unlike the other constructor, this one reads the product name from the shared update
            // info and upper-cases it along with the resource suffix.
            String productName = Common.updateInfo.GetProductName();
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);

            // The theme goes first, because the DPI scaling below works on its background.
            ChangeTheme(theme);

            Size newSize = BitmapToRegion.GetNewSize((int)formGraphics.DpiX);
            formGraphics.Dispose();
            Bitmap newBackground = new Bitmap(this.BackgroundImage, newSize);

            this.FormBorderStyle = FormBorderStyle.None;
            this.Width = newBackground.Width;
            this.Height = newBackground.Height;
            // Without TrimBorders no region is set, and the whole rectangle of the window is
            // shown.
            if (theme.TrimBorders)
            {
                this.Region = BitmapToRegion.getRegionFast(newBackground, System.Drawing.Color.White, 100);
            }
            newBackground.Dispose();

            if (LastInstruction.Equals(String.Empty) == false)
            {
                this.labelCompleted.Text = LastInstruction;
            }

            this.labelHeader.Text = productName.ToUpper() + this.labelHeader.Text.ToUpper();
            this.Text = this.labelHeader.Text;
        }

        /// <summary>
        /// Swaps in the theme's background, button image, colours and fonts, and moves the header
        /// and buttons as frmDeviceUpdaterStep1 does. The offsets are relative.
        /// </summary>
        private void ChangeTheme(Theme theme)
        {
            changedTheme = true;
            this.myTheme = theme;
            // Switches from the designer's font-based scaling to DPI scaling.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = theme.Background;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            this.Button1.BackgroundImage = theme.ButtonImage;
            // The button takes the exact size of the theme's image.
            this.Button1.Size = this.Button1.BackgroundImage.Size;
            this.Button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Button1.FlatAppearance.BorderSize = 0;
            // Placed from the bottom-right corner of the form's design size.
            this.Button1.Location = new Point(this.Width - theme.ButtonLocationX, this.Height - theme.ButtonLocationY);
            this.Button1.ForeColor = theme.ButtonForeColor;
            this.Button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.ButtonClose.Location = new Point(this.ButtonClose.Location.X - 12, this.ButtonClose.Location.Y + 10);

            // UseCustomFontAlways picks the font for the form and for every control except the
            // header, which gets the custom family at 10 points.
            Font usedFont = theme.UseCustomFontAlways ? theme.CustomFont : theme.DefaultFont;
            this.Font = usedFont;
            foreach (Control control in this.Controls)
            {
                if (control.Name == "labelHeader")
                {
                    this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    this.labelHeader.ForeColor = theme.HeaderForeColor;
                    control.Font = new Font(theme.CustomFont.FontFamily, 10, FontStyle.Regular);
                }
                else
                {
                    control.Font = usedFont;
                }
            }
            // Set after the loop, so the button ends with the custom font even when the loop gave
            // it the default one.
            this.Button1.Font = theme.CustomFont;

            this.labelHeader.Location = new Point(this.labelHeader.Location.X + theme.HeaderX, this.labelHeader.Location.Y + theme.HeaderY);
            // Shrinking the width by HeaderX keeps the right edge in place after the header moves
            // right by HeaderX.
            this.labelHeader.Width = this.labelHeader.Width - theme.HeaderX;
            this.labelHeader.Height = this.labelHeader.Height - 14;
        }

        private void frmFinish_Paint(object sender, PaintEventArgs e)
        {
            // The lime outline only goes with the default look.
            if (changedTheme == true)
            {
                return;
            }
            // Draws a 3-pixel lime line around the edge; using the width and height minus one
            // keeps the rectangle inside the window.
            Pen linePen = new Pen(System.Drawing.Brushes.Lime);
            linePen.Width = 3;
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);
            formGraphics.DrawRectangle(linePen, 0, 0, this.Width - 1, this.Height - 1);
            formGraphics.Dispose();
            linePen.Dispose();
        }

        private void frmFinish_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(String.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            lastPoint = new Point(e.X, e.Y);
        }

        private void frmFinish_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Moves the window by how far the cursor has moved from the press point; the
                // control moves with the window, so the cursor stays near that point.
                this.Left += e.X - lastPoint.X;
                this.Top += e.Y - lastPoint.Y;
            }
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            // Application.Exit closes the forms with the ApplicationExitCall reason, so
            // FormClosing does not call this handler again.
            Common.ReviveSysTray();
            Application.Exit();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // A normal close: FormClosing does not take the cancel path, and the application
            // context, out of forms, ends the program.
            Common.IsExiting = false;
            this.Close();
        }

        private void frmDeviceUpdaterFinish_Load(object sender, EventArgs e)
        {
            this.BringToFront();
        }

        private void frmDeviceUpdaterFinish_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing any other way while IsExiting is set counts as cancelling; a close by
            // Application.Exit is that exit already.
            if (Common.IsExiting && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                // The closing event's arguments pass through as plain EventArgs; the handler does
                // not read them.
                ButtonClose_Click(sender, e);
            }
        }
    }
}
