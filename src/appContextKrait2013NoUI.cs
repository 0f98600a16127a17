/*
 * Turns on the failure popup and checksum checking, then starts a UI-less update.
 */
namespace DeviceUpdater
{
    class appContextKrait2013NoUI : appContextDeviceNoUI
    {
        public appContextKrait2013NoUI()
        {
            Common.FailPopUpEnabled = true;

            Common.UseVerifyChecksum = true;
            startUpdate();
        }
    }
}
