/*
 * Shows the first step of the updater: a borderless, image-shaped window with product text and a
 * continue button. One constructor takes a product name and image and applies the optional static
 * Instruction text. The other takes a Theme, restyles every control, and can leave the window
 * unshaped. Dragging the form or any wired label or panel moves the window through the shared
 * mouse handlers. Continue clears Common.IsExiting and closes the form so the application context
 * shows the next one, while the close button, or any other close while IsExiting is set, exits the
 * application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using CustomShapedFormRegion;

namespace DeviceUpdater
{
    public class frmDeviceUpdaterStep1 : Form
    {
        /// <summary>
        /// This is static, so it must be set before a form is built. Only the product-name
        /// constructor reads it, and an empty value keeps the designer text.
        /// </summary>
        public static string Instruction = String.Empty;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.Button ButtonClose;
        private System.Windows.Forms.Label labelInstruction5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2_front;
        private System.Windows.Forms.Panel panelStep2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2_end;
        public System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label lblMegalodonInstruction;
        private System.Windows.Forms.Label labelInfo;

        /// <summary>
        /// Holds the cursor position at the last mouse press, in the pressed control's own
        /// coordinates; frmStep1_MouseMove measures drags from this point.
        /// </summary>
        Point lastPoint;
        /// <summary>
        /// ChangeTheme sets this flag, and it stops frmStep1_Paint from drawing the plain border
        /// over a themed background.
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

        /// <summary>
        /// Builds the controls with text and layout from the form's resources, which ApplyResources
        /// picks by the current UI culture. The drag handlers are attached only to the form,
        /// labelInstruction5, label1, label2_front and panelStep2.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDeviceUpdaterStep1));
            this.Button1 = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.labelInstruction5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2_front = new System.Windows.Forms.Label();
            this.panelStep2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2_end = new System.Windows.Forms.Label();
            this.labelHeader = new System.Windows.Forms.Label();
            this.lblMegalodonInstruction = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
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
            // labelInstruction5
            // 
            this.labelInstruction5.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelInstruction5, "labelInstruction5");
            this.labelInstruction5.ForeColor = System.Drawing.Color.Gainsboro;
            this.labelInstruction5.Name = "labelInstruction5";
            this.labelInstruction5.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelInstruction5_MouseMove);
            this.labelInstruction5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.labelInstruction5_MouseDown);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.Gainsboro;
            this.label1.Name = "label1";
            this.label1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label1_MouseMove);
            this.label1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label1_MouseDown);
            // 
            // label2_front
            // 
            this.label2_front.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label2_front, "label2_front");
            this.label2_front.ForeColor = System.Drawing.Color.Gainsboro;
            this.label2_front.Name = "label2_front";
            this.label2_front.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label2_MouseMove);
            this.label2_front.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label2_MouseDown);
            // 
            // panelStep2
            // 
            this.panelStep2.BackgroundImage = global::DeviceUpdater.Properties.Resources.usb;
            resources.ApplyResources(this.panelStep2, "panelStep2");
            this.panelStep2.Name = "panelStep2";
            this.panelStep2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelStep2_MouseMove);
            this.panelStep2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelStep2_MouseDown);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::DeviceUpdater.Properties.Resources.cyclosa;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label2_end
            // 
            this.label2_end.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label2_end, "label2_end");
            this.label2_end.ForeColor = System.Drawing.Color.Gainsboro;
            this.label2_end.Name = "label2_end";
            // 
            // labelHeader
            // 
            this.labelHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.ForeColor = System.Drawing.Color.Lime;
            this.labelHeader.Name = "labelHeader";
            // 
            // lblMegalodonInstruction
            // 
            resources.ApplyResources(this.lblMegalodonInstruction, "lblMegalodonInstruction");
            this.lblMegalodonInstruction.Name = "lblMegalodonInstruction";
            // 
            // labelInfo
            // 
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            // 
            // frmDeviceUpdaterStep1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DeviceUpdater.Properties.Resources.razerbladeBG;
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.lblMegalodonInstruction);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.label2_end);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2_front);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panelStep2);
            this.Controls.Add(this.labelInstruction5);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.Button1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDeviceUpdaterStep1";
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

        public frmDeviceUpdaterStep1(string productName, Image productImage)
        {
            InitializeComponent();

            // Reading Handle creates the window if it does not yet exist; its horizontal DPI
            // decides the size the background is scaled to.
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);
            Size newSize = BitmapToRegion.GetNewSize((int)formGraphics.DpiX);
            formGraphics.Dispose();
            Bitmap newBackground = new Bitmap(this.BackgroundImage, newSize);

            this.FormBorderStyle = FormBorderStyle.None;

            this.Width = newBackground.Width;
            this.Height = newBackground.Height;
            // Assigning Region clips the window to the shape BitmapToRegion returns for the scaled
            // bitmap, and that bitmap is disposed once the region is built.
            this.Region = CustomShapedFormRegion.BitmapToRegion.getRegionFast(newBackground, System.Drawing.Color.White, 100);
            newBackground.Dispose();
            // A non-empty Instruction replaces the label text and makes room for it: a height of
            // 30 becomes 60, and a Y of 200 becomes 180.
            if (Instruction.Equals(String.Empty) == false)
            {
                this.labelInstruction5.Text = Instruction;
                this.labelInstruction5.Height = this.labelInstruction5.Height * 2;
                this.labelInstruction5.Location = new Point(this.labelInstruction5.Location.X, this.labelInstruction5.Location.Y - 20);
            }

            this.panel1.BackgroundImage = productImage;
            // The header gets the product name in front, and label2_front becomes its own text,
            // then the name, then label2_end's text.
            this.labelHeader.Text = productName + this.labelHeader.Text;
            this.label2_front.Text = this.label2_front.Text + productName + this.label2_end.Text;
            this.Text = this.labelHeader.Text;
        }

        public frmDeviceUpdaterStep1(Theme theme)
        {
            InitializeComponent();

            // This constructor takes the product name from Common.updateInfo rather than from a
            // parameter.
            String productName = Common.updateInfo.GetProductName();
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);

            // ChangeTheme runs before scaling so the resize below uses the theme's background. Its
            // positions are computed from the designer size, because Width and Height are only
            // updated afterwards.
            ChangeTheme(theme);

            Size newSize = BitmapToRegion.GetNewSize((int)formGraphics.DpiX);
            formGraphics.Dispose();
            Bitmap newBackground = new Bitmap(this.BackgroundImage, newSize);

            this.FormBorderStyle = FormBorderStyle.None;

            this.Width = newBackground.Width;
            this.Height = newBackground.Height;
            // When TrimBorders is false, the window keeps a plain rectangle.
            if (theme.TrimBorders)
            {
                this.Region = CustomShapedFormRegion.BitmapToRegion.getRegionFast(newBackground, System.Drawing.Color.White, 100);
            }
            newBackground.Dispose();

            // Both parts are upper-cased here, unlike in the other constructor.
            this.labelHeader.Text = productName.ToUpper() + this.labelHeader.Text.ToUpper();
            this.label2_front.Text = this.label2_front.Text + productName + this.label2_end.Text;
            this.Text = this.labelHeader.Text;
        }

        /// <summary>
        /// Most steps shift controls by fixed offsets from where they currently sit, so each
        /// further call would shift them again; changedTheme records that this method has run.
        /// </summary>
        private void ChangeTheme(Theme theme)
        {
            changedTheme = true;
            this.myTheme = theme;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = theme.Background;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            this.Button1.BackgroundImage = theme.ButtonImage;
            this.Button1.Size = this.Button1.BackgroundImage.Size;
            this.Button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Button1.FlatAppearance.BorderSize = 0;
            // The button is placed from the bottom-right corner: with a 600 by 400 form and
            // offsets of 200 and 35, its top-left corner lands at (400, 365).
            this.Button1.Location = new Point(this.Width - theme.ButtonLocationX, this.Height - theme.ButtonLocationY);
            this.Button1.ForeColor = theme.ButtonForeColor;
            this.Button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.ButtonClose.Location = new Point(this.ButtonClose.Location.X - 12, this.ButtonClose.Location.Y + 10);

            panel1.BackgroundImage = theme.ProductImage;
            panel1.Size = new System.Drawing.Size(panel1.Size.Width, panel1.Size.Height);
            panel1.Location = new Point(panel1.Location.X, panel1.Location.Y + 60);

            panelStep2.Size = new System.Drawing.Size(panelStep2.Size.Width, panelStep2.Size.Height);
            panelStep2.Location = new Point(panelStep2.Location.X , panelStep2.Location.Y + 60);
            panelStep2.BackgroundImage = theme.UsbImage;

            label2_front.Location = new Point(label2_front.Location.X, label2_front.Location.Y + 80);
            labelInstruction5.Location = new Point(labelInstruction5.Location.X, labelInstruction5.Location.Y + 40);
            label1.Location = new Point(label1.Location.X, label1.Location.Y + 30);

            Font usedFont;

            // UseCustomFontAlways picks the font for every control except the header, which always
            // gets the custom family at 10 points.
            if (theme.UseCustomFontAlways == true)
            {
                usedFont = theme.CustomFont;
            }
            else
            {
                usedFont = theme.DefaultFont;
            }

            this.Font = usedFont;
            // Only direct children of the form are visited, which covers every control here
            // because all of them are added to this.Controls.
            foreach (Control control in this.Controls)
            {
                if (control.Name == "labelHeader")
                {
                    Font labelFont = new Font(theme.CustomFont.FontFamily, 10, FontStyle.Regular);
                    this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    this.labelHeader.ForeColor = theme.HeaderForeColor;
                    control.Font = labelFont;
                }
                else
                {
                    control.Font = usedFont;
                }
            }
            // This is set after the loop, which had given Button1 the shared font.
            this.Button1.Font = theme.CustomFont;

            // The header moves right by HeaderX and down by HeaderY and loses HeaderX of width, so
            // its right edge stays in place; it also loses 14 pixels of height.
            this.labelHeader.Location = new Point(this.labelHeader.Location.X + theme.HeaderX, this.labelHeader.Location.Y + theme.HeaderY);
            this.labelHeader.Width = this.labelHeader.Width - theme.HeaderX;
            this.labelHeader.Height = this.labelHeader.Height - 14;
        }

        /// <summary>
        /// Draws a 3-pixel lime frame around an unthemed window; a themed window returns at once.
        /// </summary>
        private void frmStep1_Paint(object sender, PaintEventArgs e)
        {
            if (changedTheme == true)
            {
                return;
            }
            Brush lineBrush = System.Drawing.Brushes.Lime;
            Pen linePen = new Pen(lineBrush);
            linePen.Width = 3;
            Graphics formGraphics = Graphics.FromHwnd(this.Handle);
            formGraphics.DrawRectangle(linePen, 0, 0, this.Width - 1, this.Height - 1);
            formGraphics.Dispose();
            linePen.Dispose();
        }

        private void frmStep1_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(String.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// While the left button is held, the form moves by how far the cursor has travelled since
        /// the press. A press at (10, 10) and a move to (15, 12) shift it 5 right and 2 down, which
        /// puts the cursor back at (10, 10) within the moved control. Labels and panels forward
        /// their own coordinates for both the press and the move, so the difference stays
        /// consistent.
        /// </summary>
        private void frmStep1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.Left += e.X - lastPoint.X;
                this.Top += e.Y - lastPoint.Y;
            }
        }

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

        /// <summary>
        /// Restores the tray state that the base context's InitializeUI changed, then ends the
        /// whole application instead of moving on to the next form.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            Common.ReviveSysTray();
            Application.Exit();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Clearing IsExiting first keeps FormClosing from treating this close as a cancel, and
            // it lets the context's OnFormClosed show the next form.
            Common.IsExiting = false;
            this.Close();
        }

        private void Button1_MouseHover(object sender, EventArgs e)
        {
        }

        private void Button1_MouseLeave(object sender, EventArgs e)
        {
        }

        private void frmDeviceUpdaterStep1_Click(object sender, EventArgs e)
        {

        }

        private void frmDeviceUpdaterStep1_Load(object sender, EventArgs e)
        {
            this.BringToFront();
        }

        /// <summary>
        /// Creates a new DLL_Device only to ask for its type. Outside a bundle, a Default or Dongle
        /// device gets the labelInfo text in a message box, with the form title as its caption.
        /// </summary>
        private void frmDeviceUpdaterStep1_Shown(object sender, EventArgs e)
        {
            DeviceDLL.DLL_Interface dev = new DeviceDLL.DLL_Device();
            DeviceDLL.DLL_Device.DeviceType type = dev.GetDeviceType();
            if (Common.IsBundle == false)
            {
                if (type == DeviceDLL.DLL_Device.DeviceType.Default || type == DeviceDLL.DLL_Device.DeviceType.Dongle)
                {
                    MessageBox.Show(this.labelInfo.Text, this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }       
            }
                     
        }

        private void frmDeviceUpdaterStep1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing any other way, such as Alt+F4, counts as cancelling while IsExiting is set
            // and ends the application. A close by Application.Exit is that ending already (Mono's
            // Exit, unlike .NET's, would run again from here without end).
            if (Common.IsExiting && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                ButtonClose_Click(sender, e);
            }
        }
    }
}
