/*
 * Uses the same image, flags and 1.9.0 and 1.10.1 version pair as appContextDeathStalkerEssential,
 * then builds the UI from them.
 */
namespace DeviceUpdater
{
    class appContextKeliT2LC : appContextDevice
    {

        public appContextKeliT2LC()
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
