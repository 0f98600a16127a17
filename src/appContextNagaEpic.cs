/*
 * Sets the static Common flags, with checksums and pop-ups on, the tray process kept and an empty
 * tray name, plus its image and versions 1.03 and 1.02, then calls InitializeUI.
 */
namespace DeviceUpdater
{
    class appContextNagaEpic : appContextDevice
    {
        public appContextNagaEpic()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;

            Common.KillSysTray = false;
            Common.SysTrayName = "";

            PRODUCT_IMAGE = global::DeviceUpdater.Properties.Resources.naga_epic;
            FIRMWARE_VERSION = 1.03f;
            FIRMWARE_VERSION_OLD = 1.02f;
            InitializeUI();
        }

    }
}
