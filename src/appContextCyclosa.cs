namespace DeviceUpdater
{
    /// <summary>
    /// Per-device settings for the Cyclosa, which appContextDevice uses to build the updater
    /// window.
    /// </summary>
    class appContextCyclosa : appContextDevice
    {
        public appContextCyclosa()
        {
            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.cyclosa;
            FIRMWARE_VERSION = 1.01f;
            FIRMWARE_VERSION_OLD = 1.00f;
            // Called last so the flags, image and firmware versions above are set before the UI is
            // built.
            InitializeUI();
        }

    }
}
