/*
 * Draws a progress bar entirely in OnPaint. Every property setter stores its value and calls
 * Invalidate, so any change leads to one repaint. Each paint asks Share for the clamped fraction,
 * fills that part of the width, draws the outline over it, and writes the rounded percentage on
 * top, in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomProgressBar
{
    /// <summary>
    /// A plain owner-drawn progress bar: the share (Value - Minimum) / (Maximum - Minimum) of the
    /// client area is filled in ProgressBarColor and outlined in ProgressBarBorderColor, and the
    /// percentage ("42%") is drawn centred in ProgressFont with ForeColor. The rest shows BackColor,
    /// which may be Transparent.
    /// </summary>
    public class CustomProgressBar : UserControl
    {
        /// <summary>
        /// The setters accept any numbers without checking them against each other, and Share
        /// clamps the result.
        /// </summary>
        private int minimum = 0;
        private int maximum = 100;
        private int value = 0;
        private Color progressBarColor = Color.DodgerBlue;
        private Color progressBarBorderColor = Color.DarkSlateGray;
        private Font progressFont = new Font("Arial", 9F, FontStyle.Bold);

        /// <summary>
        /// UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer make OnPaint draw everything
        /// in one buffered pass. ResizeRedraw repaints the whole bar after a resize.
        /// </summary>
        public CustomProgressBar()
        {
            // Transparent must be allowed before the forms assign BackColor = Transparent.
            SetStyle(ControlStyles.SupportsTransparentBackColor
                | ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw, true);
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        /// <summary>Setting the value repaints the bar.</summary>
        public int Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        public Color ProgressBarColor
        {
            get { return progressBarColor; }
            set { progressBarColor = value; Invalidate(); }
        }

        public Color ProgressBarBorderColor
        {
            get { return progressBarBorderColor; }
            set { progressBarBorderColor = value; Invalidate(); }
        }

        public Font ProgressFont
        {
            get { return progressFont; }
            set { progressFont = value; Invalidate(); }
        }

        /// <summary>The filled share, 0 to 1; 0 when the range is empty.</summary>
        private float Share()
        {
            if (maximum <= minimum)
            {
                return 0f;
            }
            // For example, with Minimum 0 and Maximum 200, a Value of 50 gives 0.25, and a Value
            // of 250 gives 1.25, which is clamped to 1.
            float share = (float)(value - minimum) / (maximum - minimum);
            return Math.Max(0f, Math.Min(1f, share));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle area = ClientRectangle;
            float share = Share();

            // The cast truncates: a width of 150 at a share of 0.333 gives 49.95, so 49 pixels are
            // filled. A zero width skips the fill.
            int filledWidth = (int)(area.Width * share);
            if (filledWidth > 0)
            {
                Rectangle filled = new Rectangle(area.X, area.Y, filledWidth, area.Height);
                using (Brush fill = new SolidBrush(progressBarColor))
                {
                    g.FillRectangle(fill, filled);
                }
            }

            using (Pen border = new Pen(progressBarBorderColor))
            {
                // With a one-pixel pen, DrawRectangle covers width plus one pixels, so subtracting
                // 1 keeps the right and bottom edges inside the client area.
                g.DrawRectangle(border, area.X, area.Y, area.Width - 1, area.Height - 1);
            }

            // The text comes from the clamped share, rounded, so 0.333 shows "33%" and 0.996
            // already shows "100%".
            string text = string.Format("{0}%", (int)Math.Round(share * 100f));
            using (Brush textBrush = new SolidBrush(ForeColor))
            using (StringFormat centred = new StringFormat())
            {
                centred.Alignment = StringAlignment.Center;
                centred.LineAlignment = StringAlignment.Center;
                // If ProgressFont is set to null, the control's own Font is used.
                g.DrawString(text, progressFont ?? Font, textBrush, area, centred);
            }
        }
    }
}
