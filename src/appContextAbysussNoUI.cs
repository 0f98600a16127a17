/*
 * Enables the failure popup and the checksum check in Common before starting the UI-less update.
 */
namespace DeviceUpdater
{
    class appContextAbysussNoUI : appContextDeviceNoUI
    {
        public appContextAbysussNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            startUpdate();
        }
    }
}
