/*
 * Two update contexts for one device model, one with a UI and one without; both turn on checksum
 * verification and failure pop-ups.
 */
namespace DeviceUpdater
{
    class appContextDeathAdder1800 : appContextDevice
    {
        public appContextDeathAdder1800()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            FIRMWARE_VERSION_OLD = "1.1.0";
            FIRMWARE_VERSION = "1.2.0";

            InitializeUI();
        }
    }

    class appContextDeathAdder1800NoUI : appContextDeviceNoUI
    {
        public appContextDeathAdder1800NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            // The update starts inside the constructor, so creating this object begins it at once.
            startUpdate();
        }
    }
}
