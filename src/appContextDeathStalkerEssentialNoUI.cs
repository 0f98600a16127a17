/*
 * Shows the failure popup but skips checksum checking, then starts the update with no UI.
 */
namespace DeviceUpdater
{
    class appContextDeathStalkerEssentialNoUI : appContextDeviceNoUI
    {
        public appContextDeathStalkerEssentialNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }
}
