/*
 * Groups the images, fonts, colours and layout coordinates a form can apply as its look. Because
 * Theme is a struct with public fields, assignment copies it, so changing a copy leaves the
 * original unchanged.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DeviceUpdater
{
    //used by default mainform
    public struct Theme
    {
        public Image ProductImage;
        public Image Background;
        public Image ButtonImage;
        public Image UsbImage;
        public Font DefaultFont;
        public Font CustomFont;
        public bool UseCustomFontAlways;
        public Color ProgressBarColor;
        public Color ProgressBorderColor;
        public Color ProgressBackColor;
        public Color ButtonForeColor;
        public Color HeaderForeColor;
        public bool TrimBorders;
        public int ButtonLocationX;
        public int ButtonLocationY;
        public int HeaderX;
        public int HeaderY;
    }

}
