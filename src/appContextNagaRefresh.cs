/*
 * Turns both checks on, clears the tray settings, assigns the naga_epic image and versions 1.1.0
 * and 1.2.0, then builds the UI last.
 */
namespace DeviceUpdater
{
    class appContextNagaRefresh : appContextDevice
    {
        public appContextNagaRefresh()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";

            PRODUCT_IMAGE = Properties.Resources.naga_epic;

            FIRMWARE_VERSION = "1.2.0";
            FIRMWARE_VERSION_OLD = "1.1.0";

            InitializeUI();

        }
    }
}
