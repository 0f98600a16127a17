/*
 * Wraps the firmware-transfer exports of EnaDeviceDll.dll: connecting, checking writability,
 * exporting, initializing and writing firmware data, updating, reading back, and fetching the last
 * error text. Each public method forwards to one import, except Connect, which first queries the
 * device count. Byte counts travel through ref parameters, so the native side can update the
 * caller's variables.
 */
namespace DeviceUpdater.DeviceDll
{
    using System.Runtime.InteropServices;

    public class EnaDeviceDll
    {
        [DllImport("EnaDeviceDll.dll", EntryPoint="QueryNumberOfDevices", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern void COM_QueryNumberOfDevices();
        [DllImport("EnaDeviceDll.dll", EntryPoint="ConnectToTheDevice", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern bool COM_Connect(bool connect);
        [DllImport("EnaDeviceDll.dll", EntryPoint="IsWriteable", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern bool COM_IsWriteable();
        [DllImport("EnaDeviceDll.dll", EntryPoint="ExportFile", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern bool COM_ExportFile();
        [DllImport("EnaDeviceDll.dll", EntryPoint="InitWriteFirmware", CharSet=CharSet.Ansi)]
        internal static extern bool COM_InitWriteFirmware(ref uint uiBytesToWrite, uint uiStartAddress, ref ulong uiBytesWritten);
        [DllImport("EnaDeviceDll.dll", EntryPoint="WriteFirmware", CharSet=CharSet.Ansi)]
        internal static extern bool COM_WriteFirmware(uint uiBytesToWrite, byte[] bfData, ref ulong uiBytesWritten);
        [DllImport("EnaDeviceDll.dll", EntryPoint="SendInitFWCommand", CharSet=CharSet.Ansi)]
        internal static extern bool COM_SendInitFWCmd(uint uiSize, uint uiStartAddress);
        [DllImport("EnaDeviceDll.dll", EntryPoint="UpdateFirmware", CharSet=CharSet.Ansi)]
        internal static extern bool COM_UpdateFirmware(ref ulong nActualBytes);
        [DllImport("EnaDeviceDll.dll", EntryPoint="ReadFirmware", CharSet=CharSet.Ansi)]
        internal static extern bool COM_ReadFirmware(ref ulong writtenData);
        /// <summary>
        /// Returns a pointer, so GetErrorMessage copies the ANSI text itself and the marshaler does
        /// not free the buffer.
        /// </summary>
        [DllImport("EnaDeviceDll.dll", EntryPoint="GetLastErrorMessage", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern System.IntPtr COM_GetLastErrorMessage();
        /// <summary>
        /// The device count is queried first and its result is discarded; only the result of
        /// connecting with true is returned.
        /// </summary>
        public bool Connect()
        {
            COM_QueryNumberOfDevices();
            return COM_Connect(true);
        }

        public bool IsWriteable()
        {
            return COM_IsWriteable();
        }

        public bool ExportFile()
        {
            return COM_ExportFile();
        }

        /// <summary>
        /// PtrToStringAnsi copies up to the first null byte; a null pointer yields null.
        /// </summary>
        public string GetErrorMessage()
        {
            return Marshal.PtrToStringAnsi(COM_GetLastErrorMessage());
        }

        /// <summary>
        /// Both counts are passed by reference, so any change the library makes to them is visible
        /// to the caller afterwards.
        /// </summary>
        public bool InitWriteFirmware(ref uint uiBytesToWrite, uint uiStartAddress, ref ulong uiBytesWritten)
        {
            return COM_InitWriteFirmware(ref uiBytesToWrite, uiStartAddress, ref uiBytesWritten);
        }

        /// <summary>
        /// bfData is a blittable array, so it is pinned and passed as a pointer for the duration of
        /// the call.
        /// </summary>
        public bool WriteFirmware(uint uiBytesToWrite, byte[] bfData, ref ulong uiBytesWritten)
        {
            return COM_WriteFirmware(uiBytesToWrite, bfData, ref uiBytesWritten);
        }

        public bool SendInitFWCmd(uint size, uint startAddress)
        {
            return COM_SendInitFWCmd(size, startAddress);
        }

        public bool UpdateFirmware(ref ulong writtenData)
        {
            return COM_UpdateFirmware(ref writtenData);
        }

        public bool ReadFirmware(ref ulong writtenData)
        {
            return COM_ReadFirmware(ref writtenData);
        }
    }
}
