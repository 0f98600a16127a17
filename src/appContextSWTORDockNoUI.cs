/*
 * Uses the same flags and empty tray settings as appContextSWTOR but starts the update without
 * building forms.
 */
namespace DeviceUpdater
{
    class appContextSWTORDockNoUI : appContextDeviceNoUI
    {
        public appContextSWTORDockNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            startUpdate();
        }
    }
}
