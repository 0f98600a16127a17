/*
 * Turns on the failure popup and the checksum check, then starts the update without a window.
 */
namespace DeviceUpdater
{
    class appContextDeathAdder2013NoUI : appContextDeviceNoUI
    {
        public appContextDeathAdder2013NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            startUpdate();
        }
    }

}
