/*
 * Uses the same settings as the 0202 branch of appContextDeathStalker: no checksum check, failure
 * popup on, versions 1.9.0 and 1.10.1, then the UI.
 */
namespace DeviceUpdater
{
    class appContextDeathStalkerEssential : appContextDevice
    {
        public appContextDeathStalkerEssential()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            PRODUCT_IMAGE = Properties.Resources.Abyssus;

            FIRMWARE_VERSION_OLD = "1.9.0";
            FIRMWARE_VERSION = "1.10.1";

            InitializeUI();

        }
    }
}
