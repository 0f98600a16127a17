/*
 * Enables checksum checking and the failure popup, leaves KillSysTray off, then starts a UI-less
 * update.
 */
namespace DeviceUpdater
{
    class appContextImperatorIINoUI : appContextDeviceNoUI
    {
        public appContextImperatorIINoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            startUpdate();
        }
    }
}
