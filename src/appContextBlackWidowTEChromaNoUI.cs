/*
 * Variant without a UI: sets the shared Common flags, then starts the update directly from the
 * constructor.
 */
namespace DeviceUpdater
{
    class appContextBlackWidowTEChromaNoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowTEChromaNoUI()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }
}
