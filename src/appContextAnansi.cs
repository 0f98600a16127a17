/*
 * Sets this device's static Common flags, with checksum verification off and failure pop-ups on,
 * plus its image and firmware versions 1.02 and 1.01, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextAnansi : appContextDevice
    {
        public appContextAnansi()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.anansi;
            FIRMWARE_VERSION = 1.02f;
            FIRMWARE_VERSION_OLD = 1.01f;
            InitializeUI();
        }

    }
}
