/*
 * Codes for the updater: eEvent names what can happen during an update (device and bootloader
 * arrival or removal, each erase, write and verify step with its outcome, button clicks,
 * timeouts), and eState names the phases an update can be in.
 */
namespace DeviceUpdater
{
    public enum eEvent
    {
        /// <summary>
        /// Zero is the default value of any eEvent field that has not been set.
        /// </summary>
        EVENT_NULL = 0,
        EVENT_UPDATER_START,
        EVENT_UPDATE_START,
        EVENT_UPDATE_FINISH,
        EVENT_UPDATE_FAIL,
        EVENT_DEVICE_DETECT,
        EVENT_DEVICE_VERIFY_START,
        EVENT_DEVICE_VERIFY_FINISH,
        EVENT_DEVICE_REMOVE,
        EVENT_BOOTLOADER_DETECT,
        EVENT_BOOTLOADER_SWITCH_START,
        EVENT_BOOTLOADER_SWITCH_FINISH,
        EVENT_BOOTLOADER_ARRIVAL,
        EVENT_BOOTLOADER_READY,
        EVENT_BOOTLOADER_REMOVE,
        EVENT_PROCESS_DATA_START,
        EVENT_PROCESS_DATA_FINISH,
        EVENT_PROCESS_DATA_FAIL,
        EVENT_ERASE_FLASH_START,
        EVENT_ERASE_FLASH_FINISH,
        EVENT_ERASE_FLASH_FAIL,
        EVENT_WRITE_FIRMWARE_START,
        EVENT_WRITE_FIRMWARE_FINISH,
        EVENT_WRITE_FIRMWARE_FAIL,
        EVENT_VERIFY_FIRMWARE_START,
        EVENT_VERIFY_FIRMWARE_FINISH,
        EVENT_VERIFY_FIRMWARE_FAIL,
        EVENT_UPDATE_BUTTON_CLICK,
        EVENT_NEXT_BUTTON_CLICK,
        EVENT_CLOSE_BUTTON_CLICK,
        EVENT_TIMEOUT,
        EVENT_STATE_CHANGE,
        EVENT_VERSION_CURRENT,
        EVENT_RETURN_TO_NORMAL_MODE,
        EVENT_VERSION_CHECK_START,
        EVENT_VERSION_CHECK_FINISH,
    };

    public enum eState
    {
        /// <summary>
        /// Members below count up from zero, so STATE_FAILED is 11.
        /// </summary>
        STATE_NULL = 0,
        STATE_WAITING_DEVICE,
        STATE_WAITING_DRIVER,
        STATE_WAITING_BOOTLOADER,
        STATE_PROCESSING_DATA,
        STATE_ERASING_FLASH,
        STATE_DOWNLOADING_DATA,
        STATE_VERIFYING_FIRMWARE,
        STATE_WAITING_USER_START,
        STATE_WAITING_USER_FINISH,
        STATE_CHECKING_VERSION,
        STATE_FAILED,
        STATE_LAST = STATE_FAILED,
        /// <summary>
        /// With STATE_LAST equal to 11, NUM_STATES is 12, one slot for each state from STATE_NULL
        /// to STATE_FAILED. A state added after STATE_FAILED must also become STATE_LAST, or this
        /// count comes out too small.
        /// </summary>
        NUM_STATES = (STATE_LAST + 1),
    };
}
