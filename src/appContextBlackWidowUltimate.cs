/*
 * Turns on checksum verification and failure pop-ups, sets the product image and the new and old
 * firmware versions, and only then calls the base InitializeUI.
 */
namespace DeviceUpdater
{
    using global::DeviceUpdater.Properties;

    internal class appContextBlackWidowUltimate : appContextDevice
    {
        public appContextBlackWidowUltimate()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            base.PRODUCT_IMAGE = Properties.Resources.blackwidow;
            base.FIRMWARE_VERSION = 1.08f;
            base.FIRMWARE_VERSION_OLD = 1.07f;
            base.InitializeUI();
        }
    }
}
