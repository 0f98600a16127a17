/*
 * The checksum and failure-popup flags in Common are both turned on before startUpdate is called.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowUltimateNoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowUltimateNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }
}
