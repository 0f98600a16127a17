/*
 * Turns the failure popup on and checksum checking off, then starts the update without a UI.
 */
namespace DeviceUpdater
{
    class appContextNostromoNoUI : appContextDeviceNoUI
    {
        public appContextNostromoNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }
}
