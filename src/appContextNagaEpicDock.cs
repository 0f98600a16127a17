/*
 * Sets the static Common flags, with checksums and pop-ups on and the named tray process to be
 * killed, plus its image and firmware versions 1.01 and 1.0, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextNagaEpicDock : appContextDevice
    {
        public appContextNagaEpicDock()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;

            Common.KillSysTray = true;
            Common.SysTrayName = "IxtelinNagaSysTray.exe";

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.NagaEpic_dock_fwupdater;

            FIRMWARE_VERSION = 1.01f;
            FIRMWARE_VERSION_OLD = 1.0f;
            InitializeUI();
        }

    }
}
