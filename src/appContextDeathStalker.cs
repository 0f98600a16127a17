/*
 * Picks its settings from the product ID in Common.updateInfo. The 0118 and 0202 branches differ
 * only in their version pairs, and both turn checksum checking off. Any other ID sets nothing and
 * never calls InitializeUI, so no form is built.
 */
namespace DeviceUpdater
{
    class appContextDeathStalker : appContextDevice
    {
        public appContextDeathStalker()
        {
            if (Common.updateInfo.GetPID() == "0118")
            {
                Common.FailPopUpEnabled = true;
                Common.UseVerifyChecksum = false;
                PRODUCT_IMAGE = Properties.Resources.Abyssus;

                FIRMWARE_VERSION_OLD = "1.1.0";
                FIRMWARE_VERSION = "1.1.1";

                InitializeUI();
            }
            else if (Common.updateInfo.GetPID() == "0202")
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
}
