/*
 * Sets the flags with checksum checking off and the 0.4.0 and 0.4.1 versions, then calls
 * InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextPearlyn : appContextDevice
    {

        public appContextPearlyn()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            FIRMWARE_VERSION_OLD = "0.4.0";
            FIRMWARE_VERSION = "0.4.1";

            InitializeUI();

        }
    }
}
