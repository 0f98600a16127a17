/*
 * The only context among these that sets KillSysTray to true; it also sets a SysTrayName before
 * starting the update.
 */
namespace DeviceUpdater
{
    class appContextNagaEpicDockNoUI : appContextDeviceNoUI
    {
        public appContextNagaEpicDockNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = true;
            Common.SysTrayName = "IxtelinNagaSysTray.exe";
            startUpdate();
        }
    }
}
