/*
 * Implements DLL_Interface for a device driven by EnaDeviceDll.dll, where only the firmware
 * version and device detection reach the native library. The identity members return fixed VID,
 * PID, bootloader VID/PID, product name and interface strings, and the type is always Headset.
 * Most other members return true, empty or zero without touching hardware, several of them writing
 * a Trace line. Most interface members are implemented explicitly, so they can be reached only
 * through a DLL_Interface reference; the bootloader and control-transfer members are public.
 */
namespace DeviceUpdater.DeviceDLL
{
    using System.Runtime.InteropServices;

    public class DeviceDLL_Ena : DLL_Interface
    {
        [DllImport("EnaDeviceDll.dll", EntryPoint="GetFirmwareVersion", CharSet=CharSet.Auto, SetLastError=true)]
        internal static extern double COM_GetFirmwareVersion();
        [DllImport("EnaDeviceDll.dll", EntryPoint="GetTheDevice", CharSet=CharSet.Auto, SetLastError=true)]
        internal static extern bool COM_GetTheDevice();
        /// <summary>
        /// Reports success with only a trace message, so callers see no failure here.
        /// </summary>
        bool DLL_Interface.EnterBootloader()
        {
            System.Diagnostics.Trace.WriteLine("EnterBootloader: Not implemented.");
            return true;
        }

        double DLL_Interface.GetVersion()
        {
            return COM_GetFirmwareVersion();
        }

        string DLL_Interface.GetExtendedVersion()
        {
            System.Diagnostics.Trace.WriteLine("GetExtendedVersion: Not implemented.");
            // Returns an empty string, so any caller that parses this version must handle the
            // empty case.
            return string.Empty;
        }

        bool DLL_Interface.GetSerial(byte[] serialNo, uint uLength)
        {
            System.Diagnostics.Trace.WriteLine("GetSerial: Not implemented.");
            return true;
        }

        bool DLL_Interface.SetSerial(byte[] serialNo, uint uLength)
        {
            System.Diagnostics.Trace.WriteLine("SetSerial: Not implemented.");
            return true;
        }

        /// <summary>
        /// Writes the found or not-found result to Trace and returns the native result unchanged.
        /// </summary>
        bool DLL_Interface.GetTheDevice()
        {
            if (!COM_GetTheDevice())
            {
                System.Diagnostics.Trace.WriteLine("Device not found.");
                return false;
            }
            System.Diagnostics.Trace.WriteLine("Device found.");
            return true;
        }

        /// <summary>
        /// Returns a fixed string instead of a native query; GetBLVID returns the same text.
        /// </summary>
        string DLL_Interface.GetVID()
        {
            System.Diagnostics.Trace.WriteLine("GetVID: Hard-coded.");
            return "1532";
        }

        string DLL_Interface.GetPID()
        {
            System.Diagnostics.Trace.WriteLine("GetPID: Hard-coded.");
            return "000E";
        }

        string DLL_Interface.GetBLVID()
        {
            System.Diagnostics.Trace.WriteLine("GetBLVID: Hard-coded.");
            return "1532";
        }

        string DLL_Interface.GetBLPID()
        {
            System.Diagnostics.Trace.WriteLine("GetBLPID: Hard-coded.");
            return "110D";
        }

        string DLL_Interface.GetProductName()
        {
            return "Megalodon";
        }

        string DLL_Interface.GetDeviceMI()
        {
            return "MI_02";
        }

        uint DLL_Interface.GetFWNumLines()
        {
            System.Diagnostics.Trace.WriteLine("GetFWNumLines: Not implemented.");
            // Returns zero, so a loop over GetFWLine bounded by this count runs no iterations.
            return 0;
        }

        string DLL_Interface.GetFWLine(uint uLineNumber)
        {
            System.Diagnostics.Trace.WriteLine("GetFWLine: Not implemented.");
            return string.Empty;
        }

        DLL_Device.DeviceType DLL_Interface.GetDeviceType()
        {
            return DLL_Device.DeviceType.Headset;
        }

        /// <summary>
        /// Ignores all arguments, leaves fVersion untouched and reports success.
        /// </summary>
        public bool OpenBootloader(string strBLVID, string strBLPID, string strVID, string strPID, ref float fVersion)
        {
            return true;
        }

        public void CloseBootloader()
        {
        }

        public bool ResetPipe()
        {
            return true;
        }

        /// <summary>
        /// Leaves rcBuffer unchanged and reports success.
        /// </summary>
        public bool ControlIn(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer)
        {
            return true;
        }

        public bool ControlOut(byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer)
        {
            return true;
        }

        public string GetLastErrorMessage()
        {
            // An empty message, since no native error source is consulted.
            return "";
        }

        public void Close()
        {
        }
    }
}
