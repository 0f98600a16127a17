/*
 * Enables checksum checking and the failure popup in Common, then begins a UI-less update.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowRefreshT3NoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowRefreshT3NoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }
}
