/*
 * Sets this device's static Common flags, with checksum verification and failure pop-ups on, plus
 * its image and firmware versions 1.08 and 1.07, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextBlackWidow : appContextDevice
    {
        public appContextBlackWidow()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.blackwidow;
            FIRMWARE_VERSION = 1.08f;
            FIRMWARE_VERSION_OLD = 1.07f;
            InitializeUI();
        }

    }
}
