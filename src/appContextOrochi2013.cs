namespace DeviceUpdater
{
    class appContextOrochi2013 : appContextDevice
    {
        public appContextOrochi2013()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            FIRMWARE_VERSION_OLD = 1.01f;
            FIRMWARE_VERSION = 1.02f;

            // Versions are major + minor / 100, the value CheckVersion reads from a device
            // version such as "01.02.00"; both have to be set before InitializeUI reads them.
            InitializeUI();
        }
    }
}
