/*
 * Flashes a firmware image held in the resources through the EnaDeviceDll wrapper, reacting to the
 * state handler's events. Connection is tracked locally: Init connects and announces the
 * bootloader, and Free only forgets it. An update start event runs Update, which chains the four
 * steps so the first failing one stops the rest. Each step raises its own start event and then its
 * finish or fail event and reports progress, and Update then raises the overall finish or fail.
 */
using System;
using DeviceUpdater.DeviceDll;

namespace DeviceUpdater.Bootloader
{
    /// <summary>
    /// Bootloader of the Megalodon headset: flashes the Megalodon_BTL image through EnaDeviceDll
    /// with the same events and steps as BL_WinUSB (process, erase, write, verify).
    /// </summary>
    class BL_Ena : BL_Base
    {
        /// <summary>
        /// One library wrapper per bootloader object; every device call in this class goes through
        /// it, and GetErrorMessage reads its last error.
        /// </summary>
        private EnaDeviceDll enaDevice = new EnaDeviceDll();
        /// <summary>
        /// Set by a successful Init and cleared only by Free; IsConnected and ProcessFirmwareData
        /// read this flag rather than asking the device.
        /// </summary>
        private bool m_fConnected;

        public BL_Ena(ref StateHandler stateHandler, ref DeviceDLL.DLL_Interface device)
            : base(ref stateHandler, ref device)
        {
            m_fConnected = false;
        }

        public override bool Init()
        {
            if (!m_fConnected)
            {
                // Up to three connection attempts with a 100 ms pause after each failure, so a
                // missing device costs about 300 ms before false is returned; once connected,
                // later calls return true without connecting again.
                for (int i = 0; i < 3; i++)
                {
                    if (enaDevice.Connect())
                    {
                        m_fConnected = true;
                        stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_READY);
                        break;
                    }

                    Logger.getInstance().writeLog("Connect failed! Retrying...", Logger.LOG_LEVEL.ERROR);
                    System.Threading.Thread.Sleep(100);
                }
            }

            return m_fConnected;
        }

        public override void Free()
        {
            m_fConnected = false;
        }

        public override bool IsConnected()
        {
            return m_fConnected;
        }

        public override void Reset()
        {
        }

        public override string GetErrorMessage()
        {
            return enaDevice.GetErrorMessage();
        }

        protected override void HandleEvent(object sender, UpdaterEvent e)
        {
            switch (e.Get())
            {
                case eEvent.EVENT_UPDATER_START:
                case eEvent.EVENT_BOOTLOADER_SWITCH_FINISH:
                    Init();
                    break;

                case eEvent.EVENT_BOOTLOADER_DETECT:
                    // DoEvent sets the new state before raising the event, so this reads the state
                    // after the detect transition.
                    eState state = stateHandler.GetState();
                    if (state == eState.STATE_WAITING_BOOTLOADER || state == eState.STATE_WAITING_DEVICE)
                    {
                        Init();
                    }
                    break;

                case eEvent.EVENT_UPDATE_START:
                    Update();
                    break;

                case eEvent.EVENT_BOOTLOADER_REMOVE:
                    Free();
                    break;
            }
        }

        public override bool Update()
        {
            byte[] firmware = Properties.Resources.Megalodon_BTL;
            // The && chain stops at the first step that returns false; that step has already
            // raised its own fail event, and EVENT_UPDATE_FAIL below follows it.
            bool fResult = ProcessFirmwareData() && EraseFlash(firmware) && WriteFirmware(firmware) && VerifyFirmware(firmware);

            if (fResult)
            {
                stateHandler.DoEvent(eEvent.EVENT_UPDATE_FINISH);
                DeviceUpdater.IsUpdateConfirmed = true;
            }
            else
            {
                Logger.getInstance().writeLog("Update failed: " + GetErrorMessage(), Logger.LOG_LEVEL.ERROR);
                stateHandler.DoEvent(eEvent.EVENT_UPDATE_FAIL);
            }
            return fResult;
        }

        private bool ProcessFirmwareData()
        {
            stateHandler.DoEvent(eEvent.EVENT_PROCESS_DATA_START);
            // Nothing is converted here: the step only checks that Init has connected and that the
            // device reports it can be written, then reports full progress.
            if (!m_fConnected || !enaDevice.IsWriteable())
            {
                stateHandler.DoEvent(eEvent.EVENT_PROCESS_DATA_FAIL);
                return false;
            }
            stateHandler.DoProgress(1.0f);
            stateHandler.DoEvent(eEvent.EVENT_PROCESS_DATA_FINISH);
            return true;
        }

        private bool EraseFlash(byte[] firmware)
        {
            stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_START);
            // There is no separate erase call: the step succeeds or fails on this init command,
            // which is sent with the whole image length.
            if (!enaDevice.SendInitFWCmd((uint)firmware.Length, 0))
            {
                stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_FAIL);
                return false;
            }
            stateHandler.DoProgress(1.0f);
            stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_FINISH);
            return true;
        }

        private bool WriteFirmware(byte[] firmware)
        {
            stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_START);
            uint uBytesToWrite = (uint)firmware.Length;
            ulong uBytesWritten = 0;
            // If this call fails the loop below never runs and the step fails; both counters are
            // passed by reference for the library to fill.
            bool fResult = enaDevice.InitWriteFirmware(ref uBytesToWrite, 0, ref uBytesWritten);

            // The chunk size is the page size from the shared update info and must be above zero
            // for the offset to advance; a 10000-byte image with 4096-byte pages goes out as 4096,
            // 4096 and 1808 bytes.
            int iChunk = Common.updateInfo.GetPageSize();
            for (int offset = 0; fResult && offset < firmware.Length; offset += iChunk)
            {
                byte[] chunk = new byte[Math.Min(iChunk, firmware.Length - offset)];
                Array.Copy(firmware, offset, chunk, 0, chunk.Length);
                fResult = enaDevice.WriteFirmware((uint)chunk.Length, chunk, ref uBytesWritten);
                // Progress is the byte count the library reports through uBytesWritten, divided by
                // the image length.
                stateHandler.DoProgress((float)uBytesWritten / firmware.Length);
            }

            if (!fResult)
            {
                stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_FAIL);
                return false;
            }
            stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_FINISH);
            return true;
        }

        private bool VerifyFirmware(byte[] firmware)
        {
            stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_START);
            ulong uActualBytes = 0;
            ulong uReadBytes = 0;
            bool fResult = enaDevice.UpdateFirmware(ref uActualBytes) && enaDevice.ReadFirmware(ref uReadBytes);

            // Only counts are checked: both calls must succeed, the two counts must match, and
            // they must equal the image length.
            if (!fResult || uActualBytes != uReadBytes || uReadBytes != (ulong)firmware.Length)
            {
                stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_FAIL);
                return false;
            }
            stateHandler.DoProgress(1.0f);
            stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_FINISH);
            return true;
        }
    }
}
