namespace DeviceUpdater
{
    class appContextOrochi2013 : appContextDevice
    {
        public appContextOrochi2013()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            FIRMWARE_VERSION_OLD = "1.1.2";
            FIRMWARE_VERSION = "1.2.0";

            // Both version strings have to be set before InitializeUI reads them.
            InitializeUI();
        }
    }
}
