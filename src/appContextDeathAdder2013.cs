/*
 * Sets both Common flags and the version pair, then builds the UI; no PRODUCT_IMAGE is assigned
 * here.
 */
namespace DeviceUpdater
{
    class appContextDeathAdder2013 : appContextDevice
    {
        public appContextDeathAdder2013()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            FIRMWARE_VERSION_OLD = "1.3.0";
            FIRMWARE_VERSION = "1.4.3";

            InitializeUI();
        }
    }
}
