/*
 * Update context with a UI: sets the shared Common flags (checksum verification off, failure
 * pop-ups on), then the product image and firmware versions, then builds the UI.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowTEChroma : appContextDevice
    {
        public appContextBlackWidowTEChroma()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;

            PRODUCT_IMAGE = Properties.Resources.blackwidow;
            FIRMWARE_VERSION = "1.1.1";
            FIRMWARE_VERSION_OLD = "1.0.0";

            InitializeUI();
        }
    }
}
