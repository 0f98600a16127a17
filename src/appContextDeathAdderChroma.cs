/*
 * Assigns the failure popup and checksum flags and the 1.3.1 and 1.4.2 version strings before
 * InitializeUI is called.
 */
namespace DeviceUpdater
{
    class appContextDeathAdderChroma : appContextDevice
    {

        public appContextDeathAdderChroma()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            FIRMWARE_VERSION_OLD = "1.3.1";
            FIRMWARE_VERSION = "1.4.2";

            InitializeUI();
            
        }
    }
}
