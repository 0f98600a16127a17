using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater.Bootloader
{
    /// <summary>
    /// A device's bootloader: connects to it and flashes the firmware, driven by the events of
    /// the state handler it subscribes to.
    /// </summary>
    abstract class BL_Base
    {
        protected DLL_Interface device;
        protected StateHandler stateHandler;

        protected BL_Base(ref StateHandler stateHandler, ref DLL_Interface device)
        {
            this.stateHandler = stateHandler;
            this.device = device;
        }

        public void SubscribeEvents()
        {
            stateHandler.RaiseUpdaterEvent += HandleEvent;
        }

        public void UnsubscribeEvents()
        {
            stateHandler.RaiseUpdaterEvent -= HandleEvent;
        }

        public abstract bool Init();
        public abstract void Free();
        public abstract bool IsConnected();
        public abstract void Reset();
        public abstract bool Update();
        public abstract string GetErrorMessage();

        protected abstract void HandleEvent(object sender, UpdaterEvent e);
    }
}
