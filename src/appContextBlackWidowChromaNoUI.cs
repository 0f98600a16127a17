/*
 * Skips checksum checks, shows the failure popup, then starts the update with no UI.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowChromaNoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowChromaNoUI()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }
}
