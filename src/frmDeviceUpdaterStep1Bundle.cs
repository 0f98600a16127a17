/*
 * Shows a borderless window sized to a DPI-scaled copy of its background image and, in some cases,
 * shaped by a region built from that bitmap. One constructor fills the product name into the
 * resource format strings and can swap in the shared Instruction text. The other applies a Theme,
 * which moves controls, sets fonts and turns off the painted border. With no title bar, the form
 * and its labels share lastPoint to let the user drag the window. The main button clears
 * Common.IsExiting before closing, so only the close button path or a close while IsExiting is set
 * ends the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using CustomShapedFormRegion;

namespace DeviceUpdater
{
    public partial class frmDeviceUpdaterStep1Bundle : Form
    {
        /// <summary>
        /// Static and shared by every instance; only the product-name constructor reads it, so it
        /// must be set before that constructor runs, and an empty value keeps the designer text.
        /// </summary>
        public static string Instruction = string.Empty;
        /// <summary>
        /// Position of the last mouse-down in the coordinates of the control that received it; the
        /// drag handlers move the form by the offset from this point.
        /// </summary>
        private Point lastPoint = new Point();

        /// <summary>
        /// Set by ChangeTheme; when true, Paint skips drawing the lime border.
        /// </summary>
        private bool changedTheme;
        Theme myTheme;

        public frmDeviceUpdaterStep1Bundle(string productName, Image productImage)
        {
            InitializeComponent();

            // Reading Handle creates the window handle if it does not exist yet; the Graphics is
            // used only to read the horizontal DPI and is disposed right after.
            Graphics g = Graphics.FromHwnd(Handle);

            Size newSize = CustomShapedFormRegion.BitmapToRegion.GetNewSize((int)g.DpiX);
            g.Dispose();
            // The scaled bitmap only sets the form size and the region and is then disposed;
            // BackgroundImage itself is not replaced.
            Bitmap newBackground = new Bitmap(BackgroundImage, newSize);

            FormBorderStyle = FormBorderStyle.None;
            Width = newBackground.Width;
            Height = newBackground.Height;
            Region = BitmapToRegion.getRegionFast(newBackground, Color.White, 100);
            newBackground.Dispose();

            // A non-empty Instruction replaces labelInstruction2's text, which is then doubled in
            // height and moved up 20 pixels to fit. The text still goes through string.Format
            // below, so {0} becomes the product name and an unmatched brace throws
            // FormatException.
            if (Instruction.Equals(string.Empty) == false)
            {
                labelInstruction2.Text = Instruction;
                labelInstruction2.Height = labelInstruction2.Height * 2;
                labelInstruction2.Location = new Point(labelInstruction2.Location.X, labelInstruction2.Location.Y - 20);
            }
            // The header is not a format string: the product name is prepended to its designer
            // text.
            labelHeader.Text = productName + labelHeader.Text;
            labelInstruction1.Text = string.Format(labelInstruction1.Text, productName);
            labelInstruction2.Text = string.Format(labelInstruction2.Text, productName);
            labelInstruction3.Text = string.Format(labelInstruction3.Text, productName);
            chkMouse.Text = string.Format(chkMouse.Text, productName);
            chkDock.Text = string.Format(chkDock.Text, productName);
            Text = labelHeader.Text;
        }

        /// <summary>
        /// Takes the product name from Common.updateInfo; here the instruction texts are not
        /// formatted and Instruction is ignored.
        /// </summary>
        public frmDeviceUpdaterStep1Bundle(Theme theme)
        {
            InitializeComponent();

            string productName = Common.updateInfo.GetProductName();

            Graphics g = Graphics.FromHwnd(Handle);
            // ChangeTheme runs before the resize below, so the scaled bitmap comes from
            // theme.Background, and the button position it computes uses the form's designer size,
            // not the final one.
            ChangeTheme(theme);

            Size newSize = CustomShapedFormRegion.BitmapToRegion.GetNewSize((int)g.DpiX);
            g.Dispose();
            Bitmap newBackground = new Bitmap(BackgroundImage, newSize);

            FormBorderStyle = FormBorderStyle.None;
            Width = newBackground.Width;
            Height = newBackground.Height;

            // Without TrimBorders the form stays rectangular.
            if (theme.TrimBorders == true)
            {
                Region = BitmapToRegion.getRegionFast(newBackground, Color.White, 100);
            }
            newBackground.Dispose();
            labelHeader.Text = productName + labelHeader.Text;
            Text = labelHeader.Text;
        }

        private void ChangeTheme(Theme theme)
        {
            changedTheme = true;
            myTheme = theme;
            AutoScaleMode = AutoScaleMode.Dpi;
            BackgroundImage = theme.Background;
            BackgroundImageLayout = ImageLayout.Stretch;
            Button1.BackgroundImage = theme.ButtonImage;
            // The button takes the size of its theme image.
            Button1.Size = Button1.BackgroundImage.Size;
            Button1.FlatStyle = FlatStyle.Flat;
            Button1.FlatAppearance.BorderSize = 0;
            // Placed relative to the right and bottom edges; for example, width 600 with
            // ButtonLocationX 150 gives X = 450.
            Button1.Location = new Point(this.Width - theme.ButtonLocationX, this.Height - theme.ButtonLocationY);
            Button1.ForeColor = theme.ButtonForeColor;

            Button1.TextAlign = ContentAlignment.MiddleCenter;
          
            // Fixed pixel shifts of the close button and labels for the themed layout.
            ButtonClose.Location = new Point(ButtonClose.Location.X -12, ButtonClose.Location.Y +10);
            labelInstruction1.Location = new Point(labelInstruction1.Location.X, labelInstruction1.Location.Y + 80);
            labelInstruction2.Location = new Point(labelInstruction2.Location.X, labelInstruction2.Location.Y + 40);
            labelInstruction3.Location = new Point(labelInstruction3.Location.X, labelInstruction3.Location.Y + 30);

            Font defaultFont;
            if (theme.UseCustomFontAlways == true)
            {
                defaultFont = theme.CustomFont;
            }
            else
            {
                defaultFont = theme.DefaultFont;
            }
            Font = defaultFont;
            // Every direct child gets defaultFont except the header, which gets a new 14-point
            // font of the same family; Button1's font is overridden afterwards with CustomFont
            // regardless of UseCustomFontAlways.
            foreach (Control item in Controls)
            {
                if (item.Name == "labelHeader")
                {
                    var f = new Font(defaultFont.FontFamily, 14f);
                    labelHeader.TextAlign = ContentAlignment.MiddleLeft;
                    labelHeader.ForeColor = theme.HeaderForeColor;
                    item.Font = f;
                }
                else
                {
                    item.Font = defaultFont;
                }
            }

            Button1.Font = theme.CustomFont;
            // Moving the header right by HeaderX and narrowing it by the same amount keeps its
            // right edge in place.
            labelHeader.Location = new Point(labelHeader.Location.X + theme.HeaderX, labelHeader.Location.Y + theme.HeaderY);
            labelHeader.Width = labelHeader.Width - theme.HeaderX;
            labelHeader.Height = labelHeader.Height - 14;

        }

        /// <summary>
        /// Only unthemed forms get the border: a 3-pixel lime rectangle drawn through a Graphics
        /// made from the handle, not through e.Graphics.
        /// </summary>
        private void frmStep1_Paint(object sender, PaintEventArgs e)
        {
            if (changedTheme == true)
                return;
            Brush b = Brushes.Lime;
            Pen pen = new Pen(b);
            pen.Width = 3.0F;

            Graphics g = Graphics.FromHwnd(Handle);
            g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            g.Dispose();
            pen.Dispose();
        }

        #region dragging
        /// <summary>
        /// When labels forward here, e holds coordinates relative to the label; this works because
        /// mouse capture sends the following moves to the same control.
        /// </summary>
        private void frmStep1_MouseDown(object sender, MouseEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("MouseDown at: {0},{1}.",
                e.X, e.Y));
            lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// For example, a press at (10,10) and a move to (15,12) shift the form by (5,2); since the
        /// control moves with the form, the cursor is back at (10,10) relative to it, so each move
        /// applies only the new offset.
        /// </summary>
        private void frmStep1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Left += e.X - lastPoint.X;
                this.Top += e.Y - lastPoint.Y;
            }
        }

        /// <summary>
        /// The handlers in this region all forward to the form's drag handlers; the designer wires
        /// labelInstruction1 to label2_*, labelInstruction2 to labelInstruction5_* and
        /// labelInstruction3 to label1_*.
        /// </summary>
        private void labelHeader_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }


        private void labelHeader_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void label2_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void label2_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void panelStep1_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void panelStep1_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void panelStep2_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void panelStep2_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void labelInstruction3_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void labelInstruction3_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void labelInstruction4_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void labelInstruction4_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void labelInstruction5_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void labelInstruction5_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            frmStep1_MouseDown(sender, e);
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            frmStep1_MouseMove(sender, e);
        }

        #endregion
     
        /// <summary>
        /// Application.Exit closes the forms with CloseReason.ApplicationExitCall, which
        /// FormClosing skips, so this method does not run a second time for this form.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            Common.ReviveSysTray();
            Application.Exit();
        }

        /// <summary>
        /// IsExiting is cleared before Close so that FormClosing does not treat this close as a
        /// request to exit the application.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            Common.IsExiting = false;
            Close();
        }

        #region button handlers
        private void Button1_MouseHover(object sender, EventArgs e)
        {
            
        }

        private void Button1_MouseLeave(object sender, EventArgs e)
        {
          
        }
        #endregion

        private void frmDeviceUpdaterStep1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Brings the form to the front of the z-order when it first loads.
        /// </summary>
        private void frmDeviceUpdaterStep1_Load(object sender, EventArgs e)
        {
            BringToFront();
        }

        private void frmDeviceUpdaterStep1_Shown(object sender, EventArgs e)
        {
        }

        private void frmDeviceUpdaterStep1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close while IsExiting is set, such as one from the system, takes the cancel
            // path: the tray icon is restored and the application exits. A close by Application.Exit
            // is that exit already (Mono's Exit, unlike .NET's, would run again from here).
            if (Common.IsExiting == true && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                ButtonClose_Click(sender, e);
            }
        }
    }
}
