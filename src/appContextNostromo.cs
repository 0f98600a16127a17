namespace DeviceUpdater
{
    /// <summary>
    /// Per-device settings for the Nostromo, which appContextDevice uses to build the updater
    /// window.
    /// </summary>
    class appContextNostromo : appContextDevice
    {
        public appContextNostromo()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.nostromo;
            FIRMWARE_VERSION = 1.01f;
            FIRMWARE_VERSION_OLD = 1.00f;
            // Called last so the flags, image and firmware versions above are set before the UI is
            // built.
            InitializeUI();
        }

    }
}
