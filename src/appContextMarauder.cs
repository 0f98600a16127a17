namespace DeviceUpdater
{
    /// <summary>
    /// Per-device settings for the Marauder, which appContextDevice uses to build the updater
    /// window.
    /// </summary>
    class appContextMarauder : appContextDevice
    {
        public appContextMarauder()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.marauder;
            FIRMWARE_VERSION = 1.01f;
            FIRMWARE_VERSION_OLD = 1.00f;
            // Called last so the flags, image and firmware versions above are set before the UI is
            // built.
            InitializeUI();
        }

    }
}
