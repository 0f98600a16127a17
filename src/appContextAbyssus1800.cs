/*
 * Sets the shared Common flags, the product image and the old and new firmware versions, then
 * builds the UI, calling InitializeUI after every field is set.
 */
namespace DeviceUpdater
{
    class appContextAbyssus1800 : appContextDevice
    {
        public appContextAbyssus1800()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            PRODUCT_IMAGE = Properties.Resources.Abyssus;

            FIRMWARE_VERSION_OLD = "1.3.1";
            FIRMWARE_VERSION = "1.3.2";

            InitializeUI();

        }
    }
}
