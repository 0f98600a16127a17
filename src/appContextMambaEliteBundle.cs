/*
 * Runs a two-device bundle update for a mouse and a dongle. Each device has its own state handler,
 * device listener, native wrapper, WinUSB bootloader and updater. The constructor sets the bundle
 * and tray-killing flags and extends the localization registry path before InitializeUI builds
 * seven forms in display order. Common.updateInfo is switched to the dongle's details while the
 * dongle objects are built, then set back to the mouse's details at the end, so the shared value
 * describes the mouse when the first form is shown.
 */
namespace DeviceUpdater
{
    using global::DeviceUpdater.Bootloader;
    using global::DeviceUpdater.DeviceDLL;
    using global::DeviceUpdater.Properties;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    internal class appContextMambaEliteBundle : appContextDevice
    {
        private StateHandler mouseStateHandler = null;
        private StateHandler dongleStateHandler = null;
        private DeviceUpdater mouseUpdater = null;
        private DeviceUpdater dongleUpdater = null;
        private DeviceListener mouseDeviceListener = null;
        private DeviceListener dongleDeviceListener = null;
        private DLL_Interface mouseDevice = null;
        private DLL_Interface dongleDevice = null;
        private ushort uDataPacketSize = 8;
        /// <summary>
        /// 0x200 is 512; it is the page size given to both devices' UpdateInfo.
        /// </summary>
        private ushort uPageSize = 0x200;
        private float fProtocolVer = 2.5f;

        public appContextMambaEliteBundle()
        {
            Common.LogEnabled = true;
            Common.IsBundle = true;
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = true;
            Common.SysTrayName = "IxtelinMambaSysTray.exe";
            // Appended before InitializeUI runs, since that method calls retrieveRegistry for the
            // localization settings.
            CLocalization.RegistryPath += "(2012)Bundle";
            base.PRODUCT_IMAGE = Properties.Resources.Mamba2012;
            this.InitializeUI();
        }

        /// <summary>
        /// InitializeUI passes these handlers, listeners and the form list by reference, so they
        /// must exist before it runs.
        /// </summary>
        public override void InitializeDevice()
        {
            this.mouseStateHandler = new StateHandler();
            this.dongleStateHandler = new StateHandler();
            this.mouseDeviceListener = new DeviceListener();
            this.dongleDeviceListener = new DeviceListener();
            base.deviceForms = new System.Collections.Generic.List<Form>();
        }

        protected override void InitializeUI()
        {
            base.FIRMWARE_VERSION = 1.03f;
            base.FIRMWARE_VERSION_OLD = 1.02f;
            // The mouse's identity strings come from the native library and feed both UpdateInfo
            // and SetDeviceAndFirmwareInfo.
            this.mouseDevice = new DLL_Device();
            string mouseVID = this.mouseDevice.GetVID();
            string mousePID = this.mouseDevice.GetPID();
            string mouseBLVID = this.mouseDevice.GetBLVID();
            string mouseBLPID = this.mouseDevice.GetBLPID();
            string mouseMI = this.mouseDevice.GetDeviceMI();
            string productName = this.mouseDevice.GetProductName();
            CLocalization.getInstance().retrieveRegistry(productName);
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            Common.updateInfo = null;
            Common.updateInfo = new UpdateInfo(mouseVID, mousePID, mouseBLVID, mouseBLPID, "", productName, 0f, this.uDataPacketSize, this.uPageSize, false, false);
            appContextDevice.SetDeviceAndFirmwareInfo(mouseVID, mousePID, mouseBLVID, mouseBLPID, mouseMI, "", "", 0f, this.fProtocolVer);
            Common.updateInfo.SetUpdateFirmwareVersion(base.FIRMWARE_VERSION);
            Common.updateInfo.SetOldFirmwareVersion(base.FIRMWARE_VERSION_OLD);
            // Runs after the mouse's update info is set and before its bootloader is created; a
            // tray is stopped only if a process named SysTrayName is running.
            Common.KnockOutSysTray();
            // base.bootloader is overwritten for the dongle below, so each updater is built while
            // its own bootloader is the current value.
            base.bootloader = new BL_WinUSB(ref this.mouseStateHandler, ref this.mouseDevice);
            this.mouseUpdater = new DeviceUpdater(ref this.mouseStateHandler, ref this.mouseDevice, ref base.bootloader);
            // The forms are added in display order: bundle intro, mouse instructions, mouse
            // update, bundle step two, dongle instructions, dongle update, finish.
            base.deviceForms.Add(new frmDeviceUpdaterStep1Bundle(productName, base.PRODUCT_IMAGE));
            base.deviceForms.Add(new frmDeviceUpdaterStep1(productName, base.PRODUCT_IMAGE));
            base.deviceForms.Add(new frmDeviceUpdaterMain(ref this.mouseUpdater, ref this.mouseStateHandler, ref this.mouseDeviceListener, productName));
            base.deviceForms.Add(new frmDeviceUpdaterStep2Bundle(productName, base.PRODUCT_IMAGE));
            this.dongleDevice = new DLL_DeviceDongle();
            string dongleVID = this.dongleDevice.GetVID();
            string donglePID = this.dongleDevice.GetPID();
            string dongleBLVID = this.dongleDevice.GetBLVID();
            string dongleBLPID = this.dongleDevice.GetBLPID();
            string dongleMI = this.dongleDevice.GetDeviceMI();
            string dongleProductName = this.dongleDevice.GetProductName();
            Common.updateInfo = null;
            // This dongle info carries the mouse's product name; dongleProductName is used only
            // for the dongle's forms.
            Common.updateInfo = new UpdateInfo(dongleVID, donglePID, dongleBLVID, dongleBLPID, "", productName, 0f, this.uDataPacketSize, this.uPageSize, false, false);
            appContextDevice.SetDeviceDongleAndFirmwareInfo(dongleVID, donglePID, dongleBLVID, dongleBLPID, dongleMI, "", "", 0f, this.fProtocolVer);
            base.bootloader = new BL_WinUSB(ref this.dongleStateHandler, ref this.dongleDevice);
            this.dongleUpdater = new DeviceUpdater(ref this.dongleStateHandler, ref this.dongleDevice, ref base.bootloader);
            base.deviceForms.Add(new frmDeviceUpdaterStep1(dongleProductName, Properties.Resources.Mamba2012_dock));
            base.deviceForms.Add(new frmDeviceUpdaterMain(ref this.dongleUpdater, ref this.dongleStateHandler, ref this.dongleDeviceListener, dongleProductName));
            base.deviceForms.Add(new frmDeviceUpdaterFinish(productName));
            // The mouse details and firmware versions go back into the shared updateInfo, so they
            // are current when the first form opens.
            Common.updateInfo = null;
            Common.updateInfo = new UpdateInfo(mouseVID, mousePID, mouseBLVID, mouseBLPID, "", productName, 0f, this.uDataPacketSize, this.uPageSize, false, false);
            Common.updateInfo.SetUpdateFirmwareVersion(base.FIRMWARE_VERSION);
            Common.updateInfo.SetOldFirmwareVersion(base.FIRMWARE_VERSION_OLD);
            // Only the first form is shown and hooked to OnFormClosed, and currIdx records its
            // position in deviceForms.
            base.currForm = base.deviceForms.First<Form>();
            base.currIdx = base.deviceForms.IndexOf(base.currForm);
            base.currForm.Closed += new EventHandler(this.OnFormClosed);
            base.currForm.Show();
        }
    }
}
