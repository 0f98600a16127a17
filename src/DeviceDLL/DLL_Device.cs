/*
 * Exposes the exports of the native DeviceDll.dll to managed code. Each extern is a P/Invoke
 * declaration, and each public method forwards to one of them. The class has no fields, so any
 * state kept between calls lives in the native library. Most wrappers pass arguments and results
 * through unchanged. GetExtendedVersion copies and then frees a native string. GetDeviceType turns
 * a numeric string into the DeviceType enum. The bootloader calls (OpenBootloader, ControlIn,
 * ControlOut, CloseBootloader) give low-level transfer access next to the normal-mode reads such
 * as VID, PID, product name and version.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceUpdater.DeviceDLL
{
    public class DLL_Device : DLL_Interface
    {
        /// <summary>
        /// Numbering starts at 0 for Mouse, while the native type string read by GetDeviceType
        /// starts at "1". Only Mouse through Dongle are produced from native data, and Invalid is
        /// the fallback.
        /// </summary>
        public enum DeviceType
        {
    	    /// <summary>
    	    /// A mouse device
    	    /// </summary>
    	    Mouse = 0x00,

    	    /// <summary>
    	    /// A keyboard device
    	    /// </summary>
    	    Keyboard = 0x01,

    	    /// <summary>
    	    /// A keypad device
    	    /// </summary>
    	    Keypad = 0x02,

    	    /// <summary>
    	    /// A dongle device
    	    /// </summary>
    	    Dongle = 0x03,

            /// <summary>
            /// A headset device
            /// </summary>
            Headset = 0x04,

    	    /// <summary>
    	    /// An invalid device
    	    /// </summary>
            Invalid = 0x05,

            /// <summary>
            /// A device of no particular type
            /// </summary>
            Default = 0x06
        };

        [DllImport("DeviceDll.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool EnterDeviceBootloader();

        [DllImport("DeviceDll.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double GetDeviceVersion();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Ansi)]
        internal static extern IntPtr GetExtendedDeviceVersion();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Ansi)]
        internal static extern bool GetDeviceSerial([Out] Byte[] serialNo, UInt32 uLength);

        [DllImport("DeviceDll.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool SetDeviceSerial([In] Byte[] serialNo, UInt32 uLength);

        [DllImport("DeviceDll.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool GetDevice();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceVID();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDevicePID();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceBLVID();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceBLPID();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceProductName();

        /// <summary>
        /// Bound under another managed name because a parameterless extern called GetDeviceType
        /// would clash with the public GetDeviceType method below, which has the same signature.
        /// The raw native result is a numeric string.
        /// </summary>
        [DllImport("DeviceDll.dll", EntryPoint = "GetDeviceType", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceTypeNumber();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetDeviceInterface();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern uint GetDeviceFWNumLines();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern void GetDeviceFWContent();

        [DllImport("DeviceDll.dll", CharSet = CharSet.Auto)]
        internal static extern string GetFirmwareLine(uint uLineNumber);

        /// <summary>
        /// Passes the bootloader and normal-mode VID/PID strings as ANSI, and the native side
        /// writes a version back through fVersion.
        /// </summary>
        [DllImport("DeviceDll.dll", EntryPoint = "OpenBootloader", CharSet = CharSet.Ansi)]
        internal static extern bool OpenBootloaderCOM([In] string strBLVID, [In] string strBLPID,
            [In] string strVID, [In] string strPID, ref float fVersion);

        [DllImport("DeviceDll.dll", EntryPoint = "CloseBootloader", CharSet = CharSet.Ansi)]
        internal static extern void CloseBootloaderCOM();

        [DllImport("DeviceDll.dll", EntryPoint = "ResetPipe", CharSet = CharSet.Ansi)]
        internal static extern bool ResetPipeCOM();

        /// <summary>
        /// The command byte, value, index and length go through as given. rcBuffer is marked [Out],
        /// so the caller must pass an allocated array for the native side to fill.
        /// </summary>
        [DllImport("DeviceDll.dll", EntryPoint = "ControlIn", CharSet = CharSet.Ansi)]
        internal static extern bool ControlInCOM(byte cCommand, ushort uValue, uint uIndex, ushort uLength, [Out] Byte[] rcBuffer);

        /// <summary>
        /// rcBuffer is marked [In] here: its contents are sent to the native side and nothing is
        /// copied back.
        /// </summary>
        [DllImport("DeviceDll.dll", EntryPoint = "ControlOut", CharSet = CharSet.Ansi)]
        internal static extern bool ControlOutCOM(byte cCommand, ushort uValue, uint uIndex, ushort uLength, [In] Byte[] rcBuffer);

        /// <summary>
        /// SetLastError is set, so Marshal.GetLastWin32Error reflects this native call's error code
        /// right after it returns.
        /// </summary>
        [DllImport("DeviceDll.dll", EntryPoint = "GetLastErrorMessage", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern string GetLastErrorMessageCOM();

        [DllImport("DeviceDll.dll", EntryPoint = "Close", CharSet = CharSet.Ansi)]
        internal static extern void CloseCOM();


        public bool EnterBootloader()
        {
            return EnterDeviceBootloader();
        }

        public double GetVersion()
        {
            return GetDeviceVersion();
        }

        /// <summary>
        /// Copies the ANSI text at the returned pointer into a managed string first, then releases
        /// the native buffer with Marshal.FreeHGlobal. Reversing the order would read freed memory.
        /// </summary>
        public string GetExtendedVersion()
        {
            IntPtr unmanagedPointer = GetExtendedDeviceVersion();
            String m = Marshal.PtrToStringAnsi(unmanagedPointer);
            Marshal.FreeHGlobal(unmanagedPointer);

            return m;
        }

        /// <summary>
        /// serialNo is marked [Out], so the caller allocates it, and uLength goes to the native
        /// side as given.
        /// </summary>
        public bool GetSerial(byte[] serialNo, uint uLength)
        {
            return GetDeviceSerial(serialNo, uLength);
        }

        public bool SetSerial(byte[] serialNo, uint uLength)
        {
            return SetDeviceSerial(serialNo, uLength);
        }

        /// <summary>
        /// DeviceUpdater treats true from here as the normal-mode device being present.
        /// </summary>
        public bool GetTheDevice()
        {
            // just a simple call
            return GetDevice();
        }

        public string GetVID()
        {
            return GetDeviceVID();
        }

        public string GetPID()
        {
            return GetDevicePID();
        }

        public string GetBLVID()
        {
            return GetDeviceBLVID();
        }

        public string GetBLPID()
        {
            return GetDeviceBLPID();
        }

        public string GetProductName()
        {
            return GetDeviceProductName();
        }

        public string GetDeviceMI()
        {
            return GetDeviceInterface();
        }

        public uint GetFWNumLines()
        {
            return GetDeviceFWNumLines();
        }

        public void GetFWContent()
        {
            GetDeviceFWContent();
        }

        public string GetFWLine(uint uLineNumber)
        {
            return GetFirmwareLine(uLineNumber);
        }

        /// <summary>
        /// Maps "1" to Mouse, "2" to Keyboard, "3" to Keypad and "4" to Dongle. Any other text,
        /// null included, falls to Invalid, so Headset and Default are never returned here.
        /// </summary>
        public DeviceType GetDeviceType()
        {
            string strTypeNumber = GetDeviceTypeNumber();

            switch (strTypeNumber)
            {
                case "1":
                    return DeviceType.Mouse;
                case "2":
                    return DeviceType.Keyboard;
                case "3":
                    return DeviceType.Keypad;
                case "4":
                    return DeviceType.Dongle;
                default:
                    break;
            }

            return DeviceType.Invalid;
        }

        /// <summary>
        /// fVersion is passed by ref straight through, so the caller's variable receives whatever
        /// the native call writes.
        /// </summary>
        public bool OpenBootloader(string strBLVID, string strBLPID, string strVID, string strPID, ref float fVersion)
        {
            return OpenBootloaderCOM(strBLVID, strBLPID, strVID, strPID, ref fVersion);
        }

        public void CloseBootloader()
        {
            CloseBootloaderCOM();
        }

        public bool ResetPipe()
        {
            return ResetPipeCOM();
        }

        public bool ControlIn(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer)
        {
            return ControlInCOM(cCommand, uValue, uIndex, uLength, rcBuffer);
        }

        public bool ControlOut(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer)
        {
            return ControlOutCOM(cCommand, uValue, uIndex, uLength, rcBuffer);
        }

        public string GetLastErrorMessage()
        {
            return GetLastErrorMessageCOM();
        }

        public void Close()
        {
            CloseCOM();
        }

        /// <summary>
        /// Makes the same native call as GetLastErrorMessage, so both return the same text.
        /// </summary>
        public string GetErrorMessage()
        {
            return DeviceDLL.DLL_Device.GetLastErrorMessageCOM();
        }

    }
}
