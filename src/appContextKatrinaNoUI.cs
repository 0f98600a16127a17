/*
 * Enables the checksum check and the failure popup, sets KillSysTray to false and assigns a
 * SysTrayName, then starts the update without forms.
 */
namespace DeviceUpdater
{
    class appContextKatrinaNoUI : appContextDeviceNoUI
    {
        public appContextKatrinaNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "IxtelinImperatorSysTray.exe";
            startUpdate();
        }

    }
}
