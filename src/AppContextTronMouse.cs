/*
 * Adapts the device context for one product. After the base constructor has prepared the device,
 * bootloader and updater, it sets shared Common flags, the product image and the firmware
 * versions. It then builds the same three-form sequence, styled by a Theme rather than by a plain
 * product image.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater
{
    //the application context for tron mouse
    class appContextTronMouse : appContextDevice
    {
        #region constructors

        public appContextTronMouse()
            : base ()
        {
            // These run after the base constructor has finished InitializeDevice, so they affect
            // only the UI built below and what follows it.
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;

            this.PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.Tron;
            this.FIRMWARE_VERSION = 1.01f;
            this.FIRMWARE_VERSION_OLD = 1.00f;
            // This call must come last because it reads FIRMWARE_VERSION and FIRMWARE_VERSION_OLD,
            // which are set just above.
            InitializeUI();
        }
        #endregion 

        #region methods
        //override parent method because we pass theme instead    
        protected override void InitializeUI()
        {
            // Unlike the base version, this does not call Common.KnockOutSysTray; the culture and
            // version setup is otherwise the same.
            String productName = Common.updateInfo.GetProductName();
            CLocalization.getInstance().retrieveRegistry(productName);
            System.Threading.Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

            Common.updateInfo.SetUpdateFirmwareVersion(this.FIRMWARE_VERSION);
            Common.updateInfo.SetOldFirmwareVersion(this.FIRMWARE_VERSION_OLD);
            Theme myTheme = SetTheme();

            deviceForms.Add(new frmDeviceUpdaterStep1(myTheme));
            deviceForms.Add(new frmDeviceUpdaterMain(ref this.deviceUpdater, ref this.stateHandler, ref this.deviceListener, myTheme));
            deviceForms.Add(new frmDeviceUpdaterFinish(myTheme));

            currForm = deviceForms.First();
            currIdx = deviceForms.IndexOf(currForm);
            currForm.Closed += new EventHandler(this.OnFormClosed);
            currForm.Show();
        }

        /// <summary>
        /// Theme is declared without a value and then returned, so in C# it is a struct and every
        /// one of its fields must be assigned here before the method compiles. Any new Theme field
        /// needs a line here.
        /// </summary>
        private Theme SetTheme()
        {
            Theme theme;
            theme.Background = global::DeviceUpdater.Properties.Resources.TRON_background_noCloseButton;
            theme.DefaultFont = new Font("Arial", 9f);
            theme.CustomFont = new Font("Terminator Two", 10f);
            theme.ProductImage = global::DeviceUpdater.Properties.Resources.Tron;
            theme.UsbImage = global::DeviceUpdater.Properties.Resources.Tron_USB;
            theme.ButtonImage = global::DeviceUpdater.Properties.Resources.TRON_background_Buttons;
            theme.HeaderForeColor = Color.FromArgb(14, 216, 255);
            theme.ButtonForeColor = Color.FromArgb(14, 216, 255);
            theme.ProgressBarColor = Color.FromArgb(1, 154, 229);
            theme.ProgressBackColor = Color.FromArgb(5, 37, 43);
            theme.ProgressBorderColor = Color.FromArgb(5, 52, 61);
            theme.TrimBorders = true;
            // ChangeTheme measures these offsets back from the form's right and bottom edges,
            // while HeaderX and HeaderY are added to the header's position.
            theme.ButtonLocationX = 200;
            theme.ButtonLocationY = 35;
            theme.UseCustomFontAlways = false;
            theme.HeaderX = 30;
            theme.HeaderY = 95;
            return theme;
        }
        #endregion
    }
}
