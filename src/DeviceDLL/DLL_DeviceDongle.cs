/*
 * Exposes a native dongle library through DLL_Interface, forwarding each method to a P/Invoke
 * import of DeviceDongleDll.dll. Most members pass their arguments and results through unchanged.
 * GetExtendedVersion copies a native ANSI string and then frees its buffer. GetDeviceType turns
 * the library's numeric type string into a DLL_Device.DeviceType. Bootloader access uses
 * OpenBootloader, ControlIn, ControlOut, ResetPipe and CloseBootloader, each mapped to its own
 * export through EntryPoint.
 */
namespace DeviceUpdater.DeviceDLL
{
    using System;
    using System.Runtime.InteropServices;

    public class DLL_DeviceDongle : DLL_Interface
    {
        [DllImport("DeviceDongleDll.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern bool EnterDeviceBootloader();
        [DllImport("DeviceDongleDll.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern double GetDeviceVersion();
        /// <summary>
        /// Returns a raw pointer rather than a string, so GetExtendedVersion can copy and free the
        /// buffer itself.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Ansi)]
        internal static extern IntPtr GetExtendedDeviceVersion();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Ansi)]
        internal static extern bool GetDeviceSerial(byte[] serialNo, uint uLength);
        [DllImport("DeviceDongleDll.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern bool SetDeviceSerial(byte[] serialNo, uint uLength);
        [DllImport("DeviceDongleDll.dll", CallingConvention=CallingConvention.Cdecl)]
        internal static extern bool GetDevice();
        /// <summary>
        /// For a string return, the interop marshaler copies the native text and then frees the
        /// native buffer with CoTaskMemFree, so the library has to allocate it in a way that call
        /// accepts.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceVID();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDevicePID();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceBLVID();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceBLPID();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceProductName();
        /// <summary>
        /// EntryPoint binds this import to the native GetDeviceType export, which leaves the
        /// managed name GetDeviceType free for the wrapper that returns an enum.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", EntryPoint="GetDeviceType", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceTypeNumber();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetDeviceInterface();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern uint GetDeviceFWNumLines();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern void GetDeviceFWContent();
        [DllImport("DeviceDongleDll.dll", CharSet=CharSet.Auto)]
        internal static extern string GetFirmwareLine(uint uLineNumber);
        /// <summary>
        /// fVersion is passed by reference, so a value the native side stores there reaches the
        /// caller's variable.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", EntryPoint="OpenBootloader", CharSet=CharSet.Ansi)]
        internal static extern bool OpenBootloaderCOM(string strBLVID, string strBLPID, string strVID, string strPID, ref float fVersion);
        [DllImport("DeviceDongleDll.dll", EntryPoint="CloseBootloader", CharSet=CharSet.Ansi)]
        internal static extern void CloseBootloaderCOM();
        [DllImport("DeviceDongleDll.dll", EntryPoint="ResetPipe", CharSet=CharSet.Ansi)]
        internal static extern bool ResetPipeCOM();
        /// <summary>
        /// rcBuffer is a blittable byte array, so it is pinned and passed directly; bytes written
        /// by the native side land in the caller's array.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", EntryPoint="ControlIn", CharSet=CharSet.Ansi)]
        internal static extern bool ControlInCOM(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer);
        [DllImport("DeviceDongleDll.dll", EntryPoint="ControlOut", CharSet=CharSet.Ansi)]
        internal static extern bool ControlOutCOM(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer);
        [DllImport("DeviceDongleDll.dll", EntryPoint="GetLastErrorMessage", CharSet=CharSet.Auto, SetLastError=true)]
        internal static extern string GetLastErrorMessageCOM();
        [DllImport("DeviceDongleDll.dll", EntryPoint="Close", CharSet=CharSet.Ansi)]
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
        /// Marshal.FreeHGlobal releases memory through LocalFree, so the exported buffer must come
        /// from an allocator that LocalFree accepts. The text is copied into a managed string
        /// before the free, and a null pointer yields null.
        /// </summary>
        public string GetExtendedVersion()
        {
            IntPtr unmanagedMemory = GetExtendedDeviceVersion();
            string strExtendedVersion = Marshal.PtrToStringAnsi(unmanagedMemory);
            Marshal.FreeHGlobal(unmanagedMemory);
            return strExtendedVersion;
        }

        public bool GetSerial(byte[] serialNo, uint uLength)
        {
            return GetDeviceSerial(serialNo, uLength);
        }

        public bool SetSerial(byte[] serialNo, uint uLength)
        {
            return SetDeviceSerial(serialNo, uLength);
        }

        public bool GetTheDevice()
        {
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
        /// Maps "1" to "4" onto Mouse, Keyboard, Keypad and Dongle; any other text, including null,
        /// yields Invalid.
        /// </summary>
        public DLL_Device.DeviceType GetDeviceType()
        {
            string number = GetDeviceTypeNumber();
            switch (number)
            {
                case "1":
                    return DLL_Device.DeviceType.Mouse;

                case "2":
                    return DLL_Device.DeviceType.Keyboard;

                case "3":
                    return DLL_Device.DeviceType.Keypad;

                case "4":
                    return DLL_Device.DeviceType.Dongle;
            }
            return DLL_Device.DeviceType.Invalid;
        }

        /// <summary>
        /// Forwards both VID/PID pairs unchanged, and whatever the native call stores in fVersion
        /// reaches the caller's variable.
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
        /// Calls the same export as GetLastErrorMessage, so both return the same text.
        /// </summary>
        public string GetErrorMessage()
        {
            return GetLastErrorMessageCOM();
        }
    }
}
