/*
 * Configures the updater for a device that uses DeviceDLL_Ena and the BL_Ena bootloader, by
 * overriding the factory methods that supply the device wrapper and the bootloader. InitializeUI
 * localizes from the product name already held in Common.updateInfo and sets the target firmware
 * version. It also sets the step and finish texts, then shows the first of three forms.
 */
namespace DeviceUpdater
{
    using global::DeviceUpdater.Bootloader;
    using global::DeviceUpdater.DeviceDLL;
    using global::DeviceUpdater.Properties;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;

    internal class appContextMegalodon : appContextDevice
    {
        public appContextMegalodon()
        {
            base.PRODUCT_IMAGE = Properties.Resources.Megalodon_fwupdater;
            base.FIRMWARE_VERSION = 2.12f;
            this.InitializeUI();
        }

        protected override DLL_Interface GetDevice()
        {
            // Supplies the Ena wrapper, whose IDs and product name are fixed strings.
            return new DeviceDLL_Ena();
        }

        protected override void InitializeBootloader(ref StateHandler stateHandler, ref DLL_Interface device)
        {
            // Swaps in BL_Ena, giving it the shared state handler and device by reference.
            this.bootloader = new BL_Ena(ref stateHandler, ref device);
        }

        protected override void InitializeUI()
        {
            // Common.updateInfo must already be set when this runs; a null value throws here.
            string productName = Common.updateInfo.GetProductName();
            CLocalization.getInstance().retrieveRegistry(productName);
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            Common.updateInfo.SetUpdateFirmwareVersion(base.FIRMWARE_VERSION);
            // These static texts are assigned before the forms below are constructed.
            frmDeviceUpdaterStep1.Instruction = "•     Connect the USB cable directly to the built-in USB port of your computer system, while pressing down the center button, as shown in the above image.";
            frmDeviceUpdaterFinish.LastInstruction = "Congratulations! You have successfully updated to the latest firmware. Please replug the device to begin using it.";
            base.deviceForms.Add(new frmDeviceUpdaterStep1(productName, base.PRODUCT_IMAGE));
            base.deviceForms.Add(new frmDeviceUpdaterMain(ref base.deviceUpdater, ref base.stateHandler, ref base.deviceListener, productName));
            base.deviceForms.Add(new frmDeviceUpdaterFinish(productName));
            base.currForm = base.deviceForms.First<Form>();
            base.currIdx = base.deviceForms.IndexOf(base.currForm);
            base.currForm.Closed += new EventHandler(this.OnFormClosed);
            base.currForm.Show();
        }
    }
}
