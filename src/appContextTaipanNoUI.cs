/*
 * Turns the failure popup on and checksum checking off, then starts a UI-less update.
 */
namespace DeviceUpdater
{
    class appContextTaipanNoUI : appContextDeviceNoUI
    {
        public appContextTaipanNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            startUpdate();
        }
    }
}
