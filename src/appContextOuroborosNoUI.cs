/*
 * Disables checksum checking and enables the failure popup before calling startUpdate.
 */
namespace DeviceUpdater
{
    class appContextOuroborosNoUI : appContextDeviceNoUI
    {
        public appContextOuroborosNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }
}
