/*
 * Applies the same Common flags and tray settings as appContextNagaRefresh, then starts the update
 * without forms.
 */
namespace DeviceUpdater
{
    class appContextNagaRefreshNoUI : appContextDeviceNoUI
    {
        public appContextNagaRefreshNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            startUpdate();
        }
    }
}
