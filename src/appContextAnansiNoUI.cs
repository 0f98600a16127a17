/*
 * Disables checksum checking, enables the failure popup, then starts a UI-less update.
 */
namespace DeviceUpdater
{
    class appContextAnansiNoUI : appContextDeviceNoUI
    {
        public appContextAnansiNoUI()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;

            startUpdate();
        }
    }
}
