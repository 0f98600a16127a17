/*
 * Declares the contract a device library fulfils so the updater can work with a device in normal
 * and bootloader modes: identify it, read its version and serial, switch it into the bootloader,
 * hand over firmware line by line, and exchange raw control transfers.
 */
using System;

namespace DeviceUpdater.DeviceDLL
{
    public interface DLL_Interface
    {
        bool EnterBootloader();
        double GetVersion();
        string GetExtendedVersion();
        /// <summary>
        /// Both take a caller-owned buffer whose usable size is passed as uLength, and return
        /// whether the call succeeded.
        /// </summary>
        bool GetSerial( byte[] serialNo, uint uLength );
        bool SetSerial( byte[] serialNo, uint uLength );
        bool GetTheDevice();
        string GetVID();
        string GetPID();
        string GetBLVID();
        string GetBLPID();
        string GetProductName();
        string GetDeviceMI();
        DLL_Device.DeviceType GetDeviceType();
        uint GetFWNumLines();
        String GetFWLine( uint uLineNumber );

        /// <summary>
        /// fVersion is passed by ref so the bootloader can write its version back to the caller.
        /// </summary>
        bool OpenBootloader( string strBLVID, string strBLPID, string strVID, string strPID, ref float fVersion );
        void CloseBootloader();

        bool ResetPipe();
        bool ControlIn( byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer );
        bool ControlOut( byte cCommand, ushort uValue, uint uIndex, ushort uLength, byte[] rcBuffer );
        string GetLastErrorMessage();
        void Close();
    }
}
