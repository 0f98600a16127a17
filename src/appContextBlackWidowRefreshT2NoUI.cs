/*
 * Turns checksum checking and the failure popup on, then starts the update with no forms.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowRefreshT2NoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowRefreshT2NoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }
}
