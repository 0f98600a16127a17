/*
 * Enables checksum checking and the failure popup, keeps KillSysTray false, sets SysTrayName, then
 * starts the update without a UI.
 */
namespace DeviceUpdater
{
    class appContextMambaEliteNoUI : appContextDeviceNoUI
    {
        public appContextMambaEliteNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "IxtelinMambaSysTray.exe";
            startUpdate();
        }
    }
}
