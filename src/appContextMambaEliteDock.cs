/*
 * Sets the static Common flags, with checksums and pop-ups on and the tray process to be killed,
 * plus its name, image and versions 1.03 and 1.02, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextMambaEliteDock : appContextDevice
    {
        public appContextMambaEliteDock()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;

            Common.KillSysTray = true;
            Common.SysTrayName = "IxtelinMambaSysTray.exe";

            // The suffix is appended, not assigned, so each construction adds another
            // "(2012)Dock".
            CLocalization.RegistryPath += "(2012)Dock";

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.Mamba2012_dock;
            FIRMWARE_VERSION = 1.03f;
            FIRMWARE_VERSION_OLD = 1.02f;
            InitializeUI();
        }

    }
}
