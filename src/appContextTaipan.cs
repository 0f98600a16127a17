/*
 * Sets the flags with checksum checking off and versions 1.1.1 and 1.2.0, then builds the UI.
 */
namespace DeviceUpdater
{
    class appContextTaipan : appContextDevice
    {

        public appContextTaipan()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            FIRMWARE_VERSION_OLD = "1.1.1";
            FIRMWARE_VERSION = "1.2.0";

            InitializeUI();

        }
    }
}
