/*
 * Turns on the failure popup and the checksum check, then starts the update without any forms.
 */
namespace DeviceUpdater
{
    class appContextAbyssus1800NoUI : appContextDeviceNoUI
    {
        public appContextAbyssus1800NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            startUpdate();
        }
    }

}
