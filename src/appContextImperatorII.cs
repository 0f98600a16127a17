/*
 * Sets the static Common flags, with checksums and pop-ups on and the tray process left running,
 * plus its name, image and versions 1.01 and 1.00, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextImperatorII : appContextDevice
    {
        public appContextImperatorII()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;

            Common.KillSysTray = false;
            Common.SysTrayName = "IxtelinImperatorSysTray.exe";

            // The suffix is appended, not assigned, so each construction adds another "(2012)".
            CLocalization.RegistryPath += "(2012)";

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.Imperator2012;
            FIRMWARE_VERSION = 1.01f;
            FIRMWARE_VERSION_OLD = 1.00f;
            InitializeUI();
        }

    }
}
