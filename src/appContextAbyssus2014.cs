/*
 * Sets this device's statics and fields, then calls InitializeUI last so the window is built from
 * them.
 */
namespace DeviceUpdater
{
    class appContextAbyssus2014 : appContextDevice
    {
        public appContextAbyssus2014()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            PRODUCT_IMAGE = Properties.Resources.Abyssus;
            FIRMWARE_VERSION_OLD = 1.00f;
            FIRMWARE_VERSION = 1.01f;
            InitializeUI();
        }
    }
}
