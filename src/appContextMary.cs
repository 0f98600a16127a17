/*
 * Assigns the naga_epic image, version 0.52.0 with old version 0.50.0, and both Common flags, then
 * calls InitializeUI last.
 */
namespace DeviceUpdater
{
    class appContextMary : appContextDevice
    {

        public appContextMary()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            PRODUCT_IMAGE = Properties.Resources.naga_epic;

            FIRMWARE_VERSION = "0.52.0";
            FIRMWARE_VERSION_OLD = "0.50.0";

            InitializeUI();

        }
    }
}
