/*
 * Sets up a themed three-step wizard. The constructor fills the Common flags, the image and the
 * versions. The overridden InitializeUI then sets the UI culture, builds the Step1, Main and
 * Finish forms in that order with one shared Theme, and shows the first one. SetTheme supplies the
 * images, fonts, colors and button position that the forms are given.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace DeviceUpdater
{
    class appContextSWTOR : appContextDevice
    {

        public appContextSWTOR()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            PRODUCT_IMAGE = Properties.Resources.SWTOR_Mouse;
            FIRMWARE_VERSION = "1.2.9";
            FIRMWARE_VERSION_OLD = "1.2.8";
            InitializeUI();

        }

        protected override void InitializeUI() {

            // The product name selects which localization settings are loaded; the culture is set
            // on this thread before any form is built, so the forms are created under it.
            string pName = Common.updateInfo.GetProductName();
            CLocalization.getInstance().retrieveRegistry(pName);
            System.Threading.Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

            // Reads FIRMWARE_VERSION, so the constructor must assign it before calling
            // InitializeUI.
            Common.updateInfo.SetUpdateFirmwareVersion(FIRMWARE_VERSION);
		    Theme theme = SetTheme();
		    deviceForms.Add(new frmDeviceUpdaterStep1(theme));
            // Passed by ref, so the main form can read and reassign the context's own updater,
            // state handler and listener fields.
            deviceForms.Add(new frmDeviceUpdaterMain(ref deviceUpdater, ref stateHandler, ref deviceListener, theme));
            deviceForms.Add(new frmDeviceUpdaterFinish(theme));

            // Starts at the first form, index 0, and OnFormClosed is hooked to it before it is
            // shown.
            currForm = deviceForms.First();
            currIdx = deviceForms.IndexOf(currForm);
            currForm.Closed += OnFormClosed;
            currForm.Show();
        }

        private Theme SetTheme()
        {
            return new Theme
            {
                Background = Properties.Resources.swtor_background,
                ButtonForeColor = System.Drawing.Color.White,
                ButtonImage = Properties.Resources.SWTOR_next_button,
                CloseButtonImage = Properties.Resources.SWTOR_exit_button,
                CustomFont = new System.Drawing.Font("HelveticaNeueLT Pro 55 Roman", 10, System.Drawing.FontStyle.Regular),
                DefaultFont = new System.Drawing.Font("DinPro-Regular", 10, System.Drawing.FontStyle.Regular),
                HeaderForeColor = System.Drawing.Color.FromArgb(213, 159, 15),
                ProgressBarColor = System.Drawing.Color.FromArgb(213, 159, 15),
                ProgressBackColor = System.Drawing.Color.FromArgb(7, 1, 1),
                ProgressBorderColor = System.Drawing.Color.FromArgb(247, 228, 126),
                TrimBorders = true,
                ButtonLocationX = 110,
                ButtonLocationY = 55
            };
        }
    }
}
