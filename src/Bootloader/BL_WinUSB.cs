/*
 * Drives a firmware update through vendor USB control transfers to a device bootloader.
 * State-handler events arrive in HandleEvent, which opens the bootloader, starts the update, frees
 * the handle or sends the exit command. Update runs ProcessFirmwareData, EraseFlash,
 * ProgramFirmware and an optional verify, in that order. ProcessFirmwareData must run first,
 * because it fills m_strFormattedData and the m_uAddressBegin/m_uAddressEnd range that the later
 * steps read. Each device call goes through thin wrappers around the base class's device
 * interface. Each erase or write is followed by a one-byte status read, and the step counts as
 * accepted only when that byte differs from 0xFF.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace DeviceUpdater.Bootloader
{
    /// <summary>
    /// Keeps the connection flag and the parsed firmware image between events. The shared state
    /// handler and device interface are passed by reference to the base class.
    /// </summary>
    class BL_WinUSB : BL_Base
    {
        /// <summary>
        /// Vendor request codes sent as the command byte of control transfers. COMMAND_STATUS is
        /// the one-byte read that follows each erase and write.
        /// </summary>
        private const Byte COMMAND_WRITE = 0x81;
        private const Byte COMMAND_ERASE = 0x82;
        private const Byte COMMAND_CHECKSUM = 0x83;
        private const Byte COMMAND_EXITBL = 0x84;
        private const Byte COMMAND_VERIFY = 0x87;
        private const Byte COMMAND_STATUS = 0x8F;
        /// <summary>
        /// Buffer size for the exit, erase and checksum transfers. Record data uses the larger
        /// m_uDataPacketSize buffers instead.
        /// </summary>
        private const int WINUSB_DATA_SIZE = 8;
        /// <summary>
        /// Shares its value with COMMAND_CHECKSUM. It is used for both the checksum request and the
        /// two-byte reply read.
        /// </summary>
        private const Byte CONTROL_REQUEST = 0x83;//(REQUEST_TYPE_VENDOR)

        /// <summary>
        /// Both sizes are read once from the shared update info when the object is built. The page
        /// size is the erase step, and the packet size caps the number of data bytes in each
        /// formatted record.
        /// </summary>
        private ushort m_uPageSize = Common.updateInfo.GetPageSize();
        private ushort m_uDataPacketSize = Common.updateInfo.GetDataPacketSize();

        /// <summary>
        /// Filled by ProcessFirmwareData. Each record is ten hex digits of header (byte count,
        /// start high/low, end high/low), then its data bytes as hex, then one space.
        /// </summary>
        string m_strFormattedData = "";
        private bool m_fConnected;
        private bool m_fJM60;
        /// <summary>
        /// m_uAddressBegin comes from the first data record parsed. m_fAddressBeginSet is set once
        /// and is never cleared in this class. m_uAddressEnd is the last address of the most
        /// recently written record.
        /// </summary>
        private uint m_uAddressBegin;
        private uint m_uAddressEnd;
        private bool m_fAddressBeginSet;

        /// <summary>
        /// Error text from the first failed attempt in the latest retry series. ProgramFirmware
        /// includes it in its failure log.
        /// </summary>
        string m_LastError = string.Empty;

        /// <summary>
        /// These private wrappers forward straight to the device interface and return its result
        /// unchanged.
        /// </summary>
        private bool OpenBootloader(string strBLVID, string strBLPID, string strVID, string strPID, ref float fVersion)
        {
            return device.OpenBootloader(strBLVID, strBLPID, strVID, strPID, ref fVersion);
        }

        private void CloseBootloader()
        {
            device.CloseBootloader();
        }

        private bool ResetPipe()
        {
            return device.ResetPipe();
        }

        private bool ControlIn(Byte cCommand, ushort uValue, uint uIndex, ushort uLength, Byte[] rcBuffer)
        {
            return device.ControlIn(cCommand, uValue, uIndex, uLength, rcBuffer);
        }

        private bool ControlOut(Byte cCommand, ushort uValue, uint uIndex, ushort uLength, Byte[] rcBuffer)
        {
            return device.ControlOut(cCommand, uValue, uIndex, uLength, rcBuffer);
        }

        private string GetLastErrorMessage()
        {
            return device.GetLastErrorMessage();
        }

        private void Close()
        {
            device.Close();
        }

        public override string GetErrorMessage()
        {
            return GetLastErrorMessage();
        }

        /// <summary>
        /// The constructor closes the bootloader on the shared device before clearing the flag, so
        /// the first Init always opens a fresh handle.
        /// </summary>
        public BL_WinUSB(ref StateHandler stateHandler, ref DeviceDLL.DLL_Interface device)
            : base(ref stateHandler, ref device)
        {
            CloseBootloader();
            m_fConnected = false;
        }

        /// <summary>
        /// Makes up to three attempts, 100 ms apart, to open the bootloader with the IDs from the
        /// update info. On success it stores the reported version and raises
        /// EVENT_BOOTLOADER_READY, which HandleEvent answers by stopping the switch timer. When
        /// already connected, it returns true without touching the device.
        /// </summary>
        public override bool Init()
        {
            if (!m_fConnected)
            {
            	Boolean fResult = false;
                for (int i = 0; i < 3; i++)
                {
                    float fVersion = 0.0f;

                    fResult = OpenBootloader(Common.updateInfo.GetBLVID(),
                        Common.updateInfo.GetBLPID(),
                        Common.updateInfo.GetVID(),
                        Common.updateInfo.GetPID(),
                        ref fVersion);

                    if (fResult)
                    {
                        m_fConnected = true;  

                        Common.updateInfo.SetBootloaderVersion(fVersion);
                        stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_READY);
                        break;
                    }
                    else
                    {
                        Logger.getInstance().writeLog("OpenBootloader failed! Retrying...", Logger.LOG_LEVEL.ERROR);
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            return m_fConnected;
        }

        /// <summary>
        /// Clearing the flag makes the next Init reopen the bootloader.
        /// </summary>
        public override void Free()
        {
            CloseBootloader();
            m_fConnected = false;
        }

        /// <summary>
        /// The device is closed first, then the bootloader through Free.
        /// </summary>
        public void ReleaseHandle()
        {
            Logger.getInstance().writeLog("Release handle...", Logger.LOG_LEVEL.INFO);

            Close();
            Free();
        }

        public override bool IsConnected()
        {
            return m_fConnected;
        }

        /// <summary>
        /// The result of the pipe reset is discarded.
        /// </summary>
        public override void Reset()
        {
            ResetPipe();
        }

        /// <summary>
        /// Created on EVENT_BOOTLOADER_SWITCH_START and null until then, which is why the stops in
        /// HandleEvent use the null-conditional operator.
        /// </summary>
        System.Timers.Timer timer;

        /// <summary>
        /// when the bootloader switch finish
        /// </summary>
        /// <param name="source">owner</param>
        /// <param name="e">Timerarg</param>
        public void TimerEvent(Object source, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, because no synchronizing object is set.
            // Stopping first makes the 20 s timeout fire once per switch, and Init then tries to
            // open the bootloader.
            timer.Stop();
            stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_SWITCH_FINISH);
            Init();
        }

        private bool WinUSB_ControlIn(Byte bCommand, ushort uValue, ushort uIndex, ushort uLength, Byte[] rbBuffer)
        {
            return ControlIn(bCommand, uValue, uIndex, uLength, rbBuffer);
        }

        private bool WinUSB_ControlOut(Byte bCommand, ushort uValue, ushort uIndex, ushort uLength, Byte[] rbBuffer)
        {
            return ControlOut(bCommand, uValue, uIndex, uLength, rbBuffer);
        }

        /// <summary>
        /// Returns the device's error text. If its upper-case form contains Common.ERROR_TIMEOUT,
        /// it sets the shared timeout flag, which Update reads to treat a failed verify as
        /// confirmed. SetDeviceToNormalMode clears that flag after a successful exit. Any exception
        /// is logged, and the result is an empty string.
        /// </summary>
        private string GetLastError()
        {
            string str = string.Empty;
            try
            {
                str = GetLastErrorMessage();
                if (str.ToUpper().Contains(Common.ERROR_TIMEOUT))
                {
                    Common.IsSemaphoreTimeout = true;
                }
            }
            catch (Exception ex)
            {
                Logger.getInstance().writeLog(ex.Message, Logger.LOG_LEVEL.ERROR);
            }

            return str;
        }

        /// <summary>
        /// Maps state-handler events to bootloader actions. Events not listed here are ignored.
        /// </summary>
        protected override void HandleEvent(object sender, UpdaterEvent e)
        {
            switch (e.Get())
            {
                case eEvent.EVENT_UPDATER_START:
                case eEvent.EVENT_BOOTLOADER_SWITCH_FINISH:
                    Init();
                    break;

                case eEvent.EVENT_BOOTLOADER_READY:
                    // Once the bootloader is open, the pending switch timeout is no longer needed.
                    timer?.Stop();
                    break;

                case eEvent.EVENT_BOOTLOADER_SWITCH_START:
                    // A new timer replaces any earlier one, which is stopped first.
                    timer?.Stop();
                    timer = new System.Timers.Timer();
                    timer.Elapsed += new ElapsedEventHandler(TimerEvent);
                    // set the time 20 second
                    timer.Interval = 20000;
                    timer.Start();
                    break;

                // Detection opens the bootloader only while the state machine is waiting for a
                // bootloader or a device. An arrival in any other state leaves the connection as
                // it is.
                case eEvent.EVENT_BOOTLOADER_DETECT:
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

                case eEvent.EVENT_CLOSE_BUTTON_CLICK:
                    // The exit command goes out only while the device is in bootloader mode and
                    // the update has not failed. The mode flag is then cleared whether or not the
                    // transfer succeeded.
                    if (Common.updateInfo.IsInBootloaderMode() && !Common.updateInfo.IsUpdateFailed())
                    {
                        Byte[] rbBuffer = new byte[WINUSB_DATA_SIZE];
                        WinUSB_ControlOut(COMMAND_EXITBL, 0, 0, 1, rbBuffer);
                        Common.updateInfo.SetInBootloaderMode(false);
                    }
                    break;

                case eEvent.EVENT_RETURN_TO_NORMAL_MODE:
                    SetDeviceToNormalMode();
                    break;
            }
        }

        /// <summary>
        /// Makes up to three exit attempts, each followed by a 500 ms pause inside
        /// RevertToNormalMode, and stops after the first success. If the update info reports that
        /// the device is not in bootloader mode, no command is sent and the result stays false.
        /// EVENT_UPDATE_FINISH is raised in both cases.
        /// </summary>
        public bool SetDeviceToNormalMode()
        {
            bool fResult = false;
            Logger.getInstance().writeLog("Setting device to normal mode...", Logger.LOG_LEVEL.INFO);

            for (int i = 0; i <= 2; i++)
            {
                if (fResult)
                {
                    // Exit loop
                    break;
                }
                RevertToNormalMode(ref fResult);
            }

            if (fResult)
            {
                Common.IsSemaphoreTimeout = false;
                Logger.getInstance().writeLog("Device set to normal mode.", Logger.LOG_LEVEL.INFO);
            }
            else
            {
                Logger.getInstance().writeLog("Device set to normal mode FAILED!", Logger.LOG_LEVEL.ERROR);
            }
            
            stateHandler.DoEvent(eEvent.EVENT_UPDATE_FINISH);
            return fResult;
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded: parse, erase, write, then verify
        /// unless the update info selects no verify. With UseVerifyChecksum the device's checksum
        /// is checked; otherwise the write loop is replayed with COMMAND_VERIFY. Both verify paths
        /// exit the bootloader and free the handle on success. Any failure falls through to
        /// EVENT_UPDATE_FAIL.
        /// </summary>
        public override bool Update()
        {
            bool fResult = ProcessFirmwareData();
            if (fResult) {
                fResult = EraseFlash();
                if (fResult) {
                    fResult = ProgramFirmware(COMMAND_WRITE);

                    if (fResult) {

                        // If firmware setting is not set to "No Verify"
                        if (!Common.updateInfo.IsNoVerify()) {

                            if (Common.UseVerifyChecksum) {
                                fResult = VerifyFirmwareProtocol2Pt0(COMMAND_VERIFY);
                            } else {
                                fResult = ProgramFirmware(COMMAND_VERIFY);
                            }

                            if (fResult) {
                                stateHandler.DoEvent(eEvent.EVENT_UPDATE_FINISH);
                                DeviceUpdater.IsUpdateConfirmed = true;
                                return fResult;
                            } else {
                                // A timeout recorded by GetLastError marks the update as
                                // confirmed, yet EVENT_UPDATE_FAIL is still raised below.
                                if (Common.IsSemaphoreTimeout) {
                                    DeviceUpdater.IsUpdateConfirmed = true; //this is a false firmware check failure
                                }
                            }
                        } else {
                            // No verify selected.
                            // Go Back to Mouse Firmware Mode.
                            if (!Common.updateInfo.IsManualBL()) {
                                // Sent only when the update info does not report a manual
                                // bootloader entry. The transfer result is ignored, and the update
                                // is reported as finished.
                                byte[] rbBuffer = new byte[WINUSB_DATA_SIZE];
                                WinUSB_ControlOut(COMMAND_EXITBL, 0, 0, 1, rbBuffer);
                            }
                            stateHandler.DoEvent(eEvent.EVENT_UPDATE_FINISH);
                            return fResult;
                        }
                    }
                }
            }
            
            stateHandler.DoEvent(eEvent.EVENT_UPDATE_FAIL);
            return fResult;
        }

        /// <summary>
        /// A Substring that clamps rather than throwing at the end of the string. A start past the
        /// end gives an empty string, and the length is cut to what remains, so Mid("ABCDE", 3, 5)
        /// gives "DE". Negative arguments are not clamped.
        /// </summary>
        private static string Mid(string strSource, int iStart, int iLength)
        {
            int iOffset = (iStart > strSource.Length ? strSource.Length : iStart);
            return strSource.Substring(iOffset, (iOffset + iLength) > strSource.Length ? (strSource.Length - iOffset) : iLength);
        }

        /// <summary>
        /// Reads every firmware line from the device interface and re-chunks the data of S1 records
        /// and Intel type 00 records into records of at most m_uDataPacketSize bytes. Chunks never
        /// span two source lines. Other S types and other Intel types are skipped. Zero lines, a
        /// null line, or a line starting with any other character returns false. Progress runs from
        /// 0 to 1 over the lines and is not reported once the state is STATE_FAILED.
        /// </summary>
        private bool ProcessFirmwareData()
        {
            uint uNumLines = device.GetFWNumLines();
            if (0 == uNumLines)
            {
                return false;
            }

            uint uAddressOld, uAddressOffset, uAddressOffsetMSB, uAddressOffsetLSB, uAddressEndMSB, uAddressEndLSB;
            float fPercent = 1.0f / uNumLines;
            m_strFormattedData = "";
            string sLine;

            stateHandler.DoEvent(eEvent.EVENT_PROCESS_DATA_START);
            
            for (uint uLine = 0; uLine < uNumLines; uLine++)
            {
                if (stateHandler.GetState() != eState.STATE_FAILED)
                {
                    stateHandler.DoProgress((uLine * fPercent));
                }

                sLine = device.GetFWLine(uLine);
                if (sLine == null)
                {
                    return false;
                }

                if ("" != sLine)
                {
                    uint uTotalAddressBytes = 0;
                    int iNewlineChar = 0;
                    string sBuffer = "";
                    uint uAddress = 0;

                    // A trailing newline is one more character to drop, together with the two
                    // checksum digits at the end.
                    if ('\n' == sLine[sLine.Length - 1])
                    {
                        iNewlineChar = 1;
                    }

                    // Motorola S1 record or Intel hex format record type 0
                    if ('S' == sLine[0])
                    {
                        if ('1' != sLine[1])
                        {
                            continue;
                        }

                        // In S1 the address is at positions 4 to 7 and data starts at 8. The 10
                        // dropped characters are type (2), count (2), address (4) and checksum
                        // (2).
                        uAddressOffsetMSB = (uint)Convert.ToInt32(Mid(sLine, 4, 2), 16);
                        uAddressOffsetLSB = (uint)Convert.ToInt32(Mid(sLine, 6, 2), 16);
                        sBuffer = Mid(sLine, 8, sLine.Length - (10 + iNewlineChar));
                    }
                    else if (':' == sLine[0])
                    {
                        if ('0' != sLine[7] || '0' != sLine[8])
                        {
                            continue;
                        }

                        // In Intel hex the address is at positions 3 to 6 and data starts at 9.
                        // The 11 dropped characters are the colon, length (2), address (4), type
                        // (2) and checksum (2). For example, ":10010000..." gives address 0x0100.
                        uAddressOffsetMSB = (uint)Convert.ToInt32(Mid(sLine, 3, 2), 16);
                        uAddressOffsetLSB = (uint)Convert.ToInt32(Mid(sLine, 5, 2), 16);
                        sBuffer = Mid(sLine, 9, sLine.Length - (11 + iNewlineChar));
                    }
                    else
                    {
                        return false;
                    }

                    // Only the 16-bit record address is used.
                    uAddressOffset = uAddressOffsetMSB * 256 + uAddressOffsetLSB;
                    uAddress = uAddressOffset;
                    uTotalAddressBytes = uAddress;
                    if (!m_fAddressBeginSet)
                    {
                        m_uAddressBegin = uAddressOffset;
                        m_fAddressBeginSet = true;
                    }
                    
                    uint uOffsetBytes = 0;
                    string sText = "";

                    // Takes the data two hex digits (one byte) at a time. uTotalAddressBytes ends
                    // one past the address of the last byte taken.
                    while (sBuffer.Length > 0)
                    {
                        sText += Mid(sBuffer, 0, 2);
                        sBuffer = Mid(sBuffer, 2, sBuffer.Length);
                        uTotalAddressBytes++;
                        uOffsetBytes++;

                        // Worked example with a packet size of 16 and 32 bytes at 0x1000: two
                        // records result, with headers "101000100F" and "101010101F".
                        if (uOffsetBytes >= m_uDataPacketSize)
                        {
                            /* write the record header */
                            uAddressOld = uAddress;
                            uAddressOffsetMSB = (uAddressOld / 256);
                            uAddressOffsetLSB = (uAddressOld % 256);
                            uAddressEndMSB = ((uTotalAddressBytes - 1) / 256);
                            uAddressEndLSB = ((uTotalAddressBytes - 1) % 256);

                            m_strFormattedData += string.Format("{0:X2}", uOffsetBytes);
                            m_strFormattedData += string.Format("{0:X2}", uAddressOffsetMSB);
                            m_strFormattedData += string.Format("{0:X2}", uAddressOffsetLSB);
                            m_strFormattedData += string.Format("{0:X2}", uAddressEndMSB);
                            m_strFormattedData += string.Format("{0:X2}", uAddressEndLSB);

                            m_strFormattedData = m_strFormattedData.ToUpper();
                            m_strFormattedData += sText + " ";
                            uAddress = uTotalAddressBytes;
                            // Every emitted record moves m_uAddressEnd, so after the loop it
                            // belongs to the last record written.
                            m_uAddressEnd = (uTotalAddressBytes - 1);

                            uOffsetBytes = 0;
                            sText = "";
                        }
                    }                    

                    // Flushes the bytes left when the line is not a multiple of the packet size.
                    // For example, 20 bytes at 0x1000 with packet size 16 leave header
                    // "0410101013".
                    if (uOffsetBytes > 0)
                    {
                        /* write the record header */
                        uAddressOld = uAddress;
                        uAddressOffsetMSB = (uAddressOld / 256);
                        uAddressOffsetLSB = (uAddressOld % 256);
                        uAddressEndMSB = ((uTotalAddressBytes - 1) / 256);
                        uAddressEndLSB = ((uTotalAddressBytes - 1) % 256);

                        m_strFormattedData += string.Format("{0:X2}", uOffsetBytes);
                        m_strFormattedData += string.Format("{0:X2}", uAddressOffsetMSB);
                        m_strFormattedData += string.Format("{0:X2}", uAddressOffsetLSB);
                        m_strFormattedData += string.Format("{0:X2}", uAddressEndMSB);
                        m_strFormattedData += string.Format("{0:X2}", uAddressEndLSB);

                        m_strFormattedData = m_strFormattedData.ToUpper();
                        m_strFormattedData += sText + " ";
                        uAddress = uTotalAddressBytes;
                        m_uAddressEnd = (uTotalAddressBytes - 1);
                    }
                }
            }

            if (stateHandler.GetState() != eState.STATE_FAILED)
            {
                stateHandler.DoProgress(1.0f);
            }

            stateHandler.DoEvent(eEvent.EVENT_PROCESS_DATA_FINISH);
            return true;
        }

        /// <summary>
        /// Erases page by page, from m_uAddressBegin up to the page that holds m_uAddressEnd,
        /// passing each page's start and end as value and index. A rejected request is retried up
        /// to three times. An accepted request is not resent, even if all three status polls fail.
        /// The loop stops at the first page that fails.
        /// </summary>
        private bool EraseFlash()
        {
            if (!m_fConnected)
            {
                return false;
            }

            uint uAddress;
            // Last page start to erase, e.g. end 0x1FFF with a 0x200 page gives 0x1E00, and end
            // 0x12FF (a part page) gives 0x1200.
            uint uTempAddressEnd = m_uAddressEnd - ((m_uAddressEnd - m_uAddressBegin) % m_uPageSize);
            float fPercent = 1.0f / (m_uAddressEnd - m_uAddressBegin);

            stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_START);
            Logger.getInstance().writeLog("EraseFlash: Erase flash starting...", Logger.LOG_LEVEL.INFO);
            for (uAddress = m_uAddressBegin; uAddress <= uTempAddressEnd; uAddress += m_uPageSize)
            {
                // Addresses are cut to 16 bits to fit the value and index fields of the transfer.
                ushort uAddressBegin = (ushort)uAddress;
                ushort uAddressEnd = (ushort)(uAddress + (m_uPageSize - 1));
                bool fResult = false;
                Byte[] rgbBuffer = new byte[WINUSB_DATA_SIZE];
                float fProgress = (uAddress - m_uAddressBegin) * fPercent;

                stateHandler.DoProgress(fProgress);

                // Pages starting at 0x1000 and 0x1800 are erased from 0x10B0 and 0x1960 instead,
                // which leaves their first bytes untouched.
                if (0x1000 == uAddressBegin)
                {
                    uAddressBegin = 0x10B0;
                    m_fJM60 = true;
                }
                else if (0x1800 == uAddressBegin)
                {
                    uAddressBegin = 0x1960;
                    m_fJM60 = true;
                }

                for (int j = 0; j < 3 && (!fResult); j++)
                {
                    System.Threading.Thread.Sleep(Common.FIRMWARE_DELAY);
                    if (WinUSB_ControlOut(COMMAND_ERASE, uAddressBegin, uAddressEnd, 0, rgbBuffer))
                    {

                        System.Threading.Thread.Sleep(Common.FIRMWARE_DELAY);
                        for (int k = 0; k < 3 && (!fResult); k++)
                        {
                            // The status byte is preset to 0xFF, the value treated as no answer,
                            // so only a byte written by the device can pass.
                            rgbBuffer[0] = 255;
                            bool fReturn = WinUSB_ControlIn(COMMAND_STATUS, 0, 0, 1, rgbBuffer);
                            if (fReturn && 0xFF != rgbBuffer[0])
                            {
                                fResult = true;
                            }
                            else
                            {
                                if (k == 0)
                                {
                                    // Only the first failed poll in each series stores the error
                                    // text.
                                    m_LastError = GetLastError();
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        break;
                    }
                    else
                    {
                        if (j == 0)
                        {
                            m_LastError = GetLastError();
                        }
                        System.Threading.Thread.Sleep(Common.FIRMWARE_DELAY);
                    }
                }

                if (!fResult)
                {
                    break;
                }
            }

            // Success is read from the loop address. With begin 0, end 0x1FFF and a 0x200 page, a
            // full run leaves uAddress at 0x2000, which passes. A failure at page 0x1E00 leaves
            // 0x1E00, which does not.
            if (uAddress >= m_uAddressEnd)
            {
                //Erase updating bar to full
                stateHandler.DoProgress(1.0f);
                stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_FINISH);
                Logger.getInstance().writeLog("EraseFlash: Erase finished.", Logger.LOG_LEVEL.INFO);
                return true;
            }

            stateHandler.DoEvent(eEvent.EVENT_ERASE_FLASH_FAIL);
            Logger.getInstance().writeLog("EraseFlash: Erase failed!", Logger.LOG_LEVEL.ERROR);
            return false;
        }

        /// <summary>
        /// Sends the exit command only while the update info reports bootloader mode; otherwise
        /// result is left as it was. The 500 ms pause follows in either case, and the mode flag is
        /// not changed here.
        /// </summary>
        private void RevertToNormalMode(ref bool result)
        {
            Byte[] rbBuffer = new byte[m_uDataPacketSize];

            if (Common.updateInfo.IsInBootloaderMode())
            {
                result = WinUSB_ControlOut(COMMAND_EXITBL, 0, 0, 1, rbBuffer);
            }

            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Replays the formatted records in order. Each record's data goes in an m_uDataPacketSize
        /// buffer padded with 0xFF, with the start address as value, the end address as index and
        /// the byte count as length. The same loop writes or verifies, depending on bCommand. It
        /// returns false as soon as the state becomes STATE_FAILED or a record fails.
        /// </summary>
        private bool ProgramFirmware(byte bCommand)
        {
            if (!m_fConnected)
            {
                return false;
            }

            bool fResult = true;
            ushort uAddressBegin = (ushort)m_uAddressBegin;
            ushort uAddressEnd = (ushort)m_uAddressEnd;
            float fPercent = 1.0f / (uAddressEnd - 1 - uAddressBegin);
            // sCopy is cut down record by record while the field stays whole, so the verify pass
            // can replay the same records.
            string sCopy = string.Copy(m_strFormattedData);

            Byte[] rbBuffer = new byte[m_uDataPacketSize];
            Byte[] rgbBuffer = new byte[m_uDataPacketSize];

            string sCommand = "Writing ";

            if (COMMAND_VERIFY == bCommand)
            {
                sCommand = "Verifying ";
                stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_START);
            }
            else
            {
                stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_START);
            }

            Trace.WriteLine(DateTime.Now.ToLongTimeString() + " : " + sCommand + " FW starting...");

            // Each pass takes the text up to the next space as one record. Every record ends in a
            // space, so the string is empty once all records are consumed.
            while (sCopy.Length > 2)
            {
                string sData = "";
                int iPosition = sCopy.IndexOf(" ");
                uint uLength, uAddress, uTempAddressEnd;
                if (0 != iPosition)
                {
                    sData = Mid(sCopy, 0, iPosition);
                    sCopy = Mid(sCopy, iPosition + 1, sCopy.Length);
                }

                // For example, "101000100F..." gives length 0x10, start 0x1000 and end 0x100F, and
                // the data bytes begin at position 10.
                uLength = (uint)Convert.ToInt32(Mid(sData, 0, 2), 16);

                uAddress = (uint)Convert.ToInt32(Mid(sData, 2, 2), 16) * 256;
                uAddress += (uint)Convert.ToInt32(Mid(sData, 4, 2), 16);
                uTempAddressEnd = (uint)Convert.ToInt32(Mid(sData, 6, 2), 16) * 256;
                uTempAddressEnd += (uint)Convert.ToInt32(Mid(sData, 8, 2), 16);

                if (stateHandler.GetState() == eState.STATE_FAILED)
                {
                    return false;
                }

                float fProgress = (uAddress - uAddressBegin) * fPercent;
                stateHandler.DoProgress(fProgress);

                /* setup the buffer in the 0xFF state */
                int iMax = rgbBuffer.Length;
                // The buffer is refilled for every record, so a short record leaves 0xFF in the
                // unused tail. Only uLength bytes are announced in the transfer.
                for (int i = 0; i < iMax; i++)
                {
                    rgbBuffer[i] = 0xff;
                }

                for (int i = 0; i < uLength; i++)
                {
                    string val = Mid(sData, i * 2 + 10, 2);

                    // An empty pair, which comes from a record shorter than its count, keeps the
                    // 0xFF already in place.
                    if ("" != val)
                    {
                        rgbBuffer[i] = byte.Parse(val, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                }

                fResult = true;
                int iTry = 0;
                while (iTry < 3)
                {
                    if (uLength < m_uDataPacketSize)
                    {
                        fResult = true; // Try to program smaller amounts of bytes than that is supposed to be sent
                    }

                    if (COMMAND_STATUS == bCommand && uTempAddressEnd >= 0xFC00)
                    {
                        fResult = true;
                        sCopy = "";
                        break;
                    }

                    System.Threading.Thread.Sleep(Common.FIRMWARE_DELAY);
                    if (WinUSB_ControlOut(bCommand, (ushort)uAddress, (ushort)uTempAddressEnd, (ushort)uLength, rgbBuffer))
                    {
                        System.Threading.Thread.Sleep(Common.FIRMWARE_DELAY);

                        int j;
                        for (j = 0; j < 3; j++)
                        {
                            // Same 0xFF preset as in EraseFlash.
                            rbBuffer[0] = 0xff;
                            fResult = WinUSB_ControlIn(COMMAND_STATUS, 0, 0, 1, rbBuffer);
                            if (fResult && 0xFF != rbBuffer[0])
                            {
                                break;
                            }
                            else
                            {
                                if (j == 0)
                                {
                                    m_LastError = GetLastError();
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                        }

                        // j reaches 3 only when every poll failed. The log then records the first
                        // error text, the address range, the last transfer result and the status
                        // byte.
                        if (j >= 3)
                        {
                            string strMessage = string.Format("Message: '{0}', Address: {1} to {2}, WinUsbReturnValue: {3}, ReturnedData: {4}, PacketSize: {5}",
                                m_LastError,
                                uAddress.ToString("X"),
                                uTempAddressEnd.ToString("X"),
                                fResult,
                                rbBuffer[0].ToString("X"),
                                m_uDataPacketSize);

                            Logger.getInstance().writeLog(strMessage, Logger.LOG_LEVEL.ERROR);

                            Trace.WriteLine(strMessage);

                            fResult = false;
                            break; // Failed at max tries and need to exit the loop.
                        }
                        break; // An accepted request always leaves the retry loop.
                    }
                    else
                    {
                        // Only the first rejected request stores the error text.
                        if (iTry == 0)
                        {
                            m_LastError = GetLastError();
                        }
                        iTry++;
                        System.Threading.Thread.Sleep(100);
                    }

                    // The combined checks allow only a second attempt after a rejected request.
                    if (iTry >= 2) // Signal nearing max tries
                    {
                        fResult = false;
                        break;
                    }

                    if (iTry != 1)
                    {
                        break;
                    }
                }

                if (!fResult)
                {
                    break;
                }
            }

            // Success requires every record to have been sent, which leaves sCopy empty.
            if (fResult && sCopy.Length < 2)
            {

                //progress bar to full when it complete the command successfully
                stateHandler.DoProgress(1.0f);

                if (COMMAND_VERIFY == bCommand)
                {
                    stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_FINISH);
                    Logger.getInstance().writeLog("ProgramFirmware: Verification completed", Logger.LOG_LEVEL.INFO);

                    // True is returned after a verify even if the exit command fails, because its
                    // result only updates fResult.
                    RevertToNormalMode(ref fResult);
                    Free();
                }
                else
                {
                    stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_FINISH);
                    Logger.getInstance().writeLog("ProgramFirmware: Download completed", Logger.LOG_LEVEL.INFO);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the device for its checksum status in mode 1 and accepts only a reply of 0. On
        /// success it exits the bootloader and frees the handle, as the per-record verify does, and
        /// returns true whatever the exit command returned.
        /// </summary>
        private unsafe bool VerifyFirmwareProtocol2Pt0(Byte bCommand)
        {
            Logger.getInstance().writeLog("Verifying Checksum...", Logger.LOG_LEVEL.INFO);
            int iChecksumMCU = 0;
            bool fResult = false;
            stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_START);
            stateHandler.DoProgress(5);
            fResult = callWinusbChecksumControl(1, &iChecksumMCU);

            if (fResult && (iChecksumMCU == 0))
            {
                stateHandler.DoProgress(10);
                Logger.getInstance().writeLog("Verify Checksum successful.", Logger.LOG_LEVEL.INFO);
                stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_FINISH);
                RevertToNormalMode(ref fResult);
                Free();
                return true;
            }
            else
            {
                Logger.getInstance().writeLog("Verify Checksum failed.", Logger.LOG_LEVEL.ERROR);
                stateHandler.DoEvent(eEvent.EVENT_VERIFY_FIRMWARE_FAIL);
                return false;
            }
        }

        /// <summary>
        /// Sends CONTROL_REQUEST with the mode as value and no data, then reads two bytes and
        /// combines them high byte first, so 0x01 0x02 gives 258. The pointer is written only when
        /// both transfers succeed.
        /// </summary>
        private unsafe bool callWinusbChecksumControl(int mode, int* checksumMCU)
        {
            byte[] rbBuffer = new byte[WINUSB_DATA_SIZE];
            if (WinUSB_ControlOut(CONTROL_REQUEST, (ushort)mode, 0, 0, rbBuffer))
            {
                if (!WinUSB_ControlIn(CONTROL_REQUEST, 0, 0, 2, rbBuffer))
                {
                    return false;
                }
                *checksumMCU = rbBuffer[0] * 256 + rbBuffer[1];
                return true;
            }
            return false;
        }
    }
}
