using System;

namespace DeviceUpdater
{
    /// <summary>
    /// The update's state machine. DoEvent moves to the next state, raises EVENT_STATE_CHANGE when
    /// the state changed, then raises the event itself to every subscriber (the main form, the
    /// DeviceUpdater and the bootloader), in the order they subscribed.
    /// </summary>
    class StateHandler
    {
        public event EventHandler<UpdaterEvent> RaiseUpdaterEvent;
        public event EventHandler<ProgressEvent> RaiseProgressEvent;

        private eState state;

        public StateHandler()
            : this(eState.STATE_NULL)
        {
        }

        public StateHandler(eState state)
        {
            this.state = state;
        }

        public eState GetState()
        {
            return state;
        }

        public void DoProgress(float progress)
        {
            EventHandler<ProgressEvent> handler = RaiseProgressEvent;
            if (handler != null)
                handler(this, new ProgressEvent(progress));
        }

        public void DoEvent(eEvent evt)
        {
            eState next = NextState(state, evt);
            if (next != state)
            {
                state = next;
                OnRaiseUpdaterEvent(new UpdaterEvent(eEvent.EVENT_STATE_CHANGE));
            }
            OnRaiseUpdaterEvent(new UpdaterEvent(evt));
        }

        private void OnRaiseUpdaterEvent(UpdaterEvent evt)
        {
            EventHandler<UpdaterEvent> handler = RaiseUpdaterEvent;
            if (handler != null)
                handler(this, evt);
        }

        /// <summary>
        /// The four states in which the flash is being changed.
        /// </summary>
        private static bool IsBusy(eState state)
        {
            return state == eState.STATE_PROCESSING_DATA || state == eState.STATE_ERASING_FLASH ||
                state == eState.STATE_DOWNLOADING_DATA || state == eState.STATE_VERIFYING_FIRMWARE;
        }

        /// <summary>
        /// Any event not listed keeps the current state.
        /// </summary>
        private static eState NextState(eState current, eEvent evt)
        {
            switch (evt)
            {
                case eEvent.EVENT_VERSION_CHECK_START:
                    return eState.STATE_CHECKING_VERSION;
                case eEvent.EVENT_UPDATER_START:
                case eEvent.EVENT_BOOTLOADER_SWITCH_START:
                    return eState.STATE_WAITING_BOOTLOADER;
                case eEvent.EVENT_BOOTLOADER_DETECT:
                    return eState.STATE_WAITING_DEVICE;
                case eEvent.EVENT_BOOTLOADER_ARRIVAL:
                    // A bootloader seen while switching or flashing is the one already in use.
                    if (current == eState.STATE_WAITING_BOOTLOADER || IsBusy(current))
                        return current;
                    return eState.STATE_WAITING_USER_START;
                case eEvent.EVENT_PROCESS_DATA_START:
                    return eState.STATE_PROCESSING_DATA;
                case eEvent.EVENT_ERASE_FLASH_START:
                    return eState.STATE_ERASING_FLASH;
                case eEvent.EVENT_WRITE_FIRMWARE_START:
                    return eState.STATE_DOWNLOADING_DATA;
                case eEvent.EVENT_VERIFY_FIRMWARE_START:
                    return eState.STATE_VERIFYING_FIRMWARE;
                case eEvent.EVENT_UPDATE_FINISH:
                case eEvent.EVENT_VERSION_CURRENT:
                    return eState.STATE_WAITING_USER_FINISH;
                case eEvent.EVENT_UPDATE_FAIL:
                case eEvent.EVENT_PROCESS_DATA_FAIL:
                case eEvent.EVENT_ERASE_FLASH_FAIL:
                case eEvent.EVENT_WRITE_FIRMWARE_FAIL:
                case eEvent.EVENT_VERIFY_FIRMWARE_FAIL:
                case eEvent.EVENT_TIMEOUT:
                    return eState.STATE_FAILED;
                case eEvent.EVENT_DEVICE_REMOVE:
                case eEvent.EVENT_BOOTLOADER_REMOVE:
                    // Unplugging while flashing fails the update; while switching to the
                    // bootloader, or once finished or failed, it is expected and changes nothing.
                    if (IsBusy(current))
                        return eState.STATE_FAILED;
                    if (current == eState.STATE_WAITING_BOOTLOADER || current == eState.STATE_WAITING_USER_FINISH ||
                        current == eState.STATE_FAILED)
                        return current;
                    return eState.STATE_WAITING_DEVICE;
                default:
                    return current;
            }
        }
    }
}
