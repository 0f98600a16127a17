/*
 * Holds one update's device data in a single object. Identity, sizes and options are fixed by the
 * constructor, while versions and progress flags are set later by whoever runs the update. BL_Ena
 * reads the page size from the instance in Common.updateInfo.
 */
using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater
{
    /// <summary>
    /// What the running update knows of its device: the IDs in normal and bootloader mode, the
    /// firmware versions, the transfer sizes and how far the update has come.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// The only public field; nothing in this class sets it.
        /// </summary>
        public DLL_Interface device;

        private string strVID;
        private string strPID;
        private string strBLVID;
        private string strBLPID;
        private string strFirmwareFile;
        private string strDeviceName;
        /// <summary>
        /// Starts as the target version passed in, and SetUpdateFirmwareVersion can replace it
        /// later.
        /// </summary>
        private float fFirmwareVersion;
        /// <summary>
        /// These are not constructor arguments: the old, device and bootloader versions read 0
        /// until their setters run.
        /// </summary>
        private float fOldFirmwareVersion;
        private float fDeviceFirmwareVersion;
        private float fBootloaderVersion;
        private ushort uDataPacketSize;
        /// <summary>
        /// BL_Ena uses this as the size of each write chunk.
        /// </summary>
        private ushort uPageSize;
        private bool fManualBL;
        private bool fNoVerify;
        private bool fSameVersion;
        /// <summary>
        /// The progress flags start false and change only through their setters.
        /// </summary>
        private bool fInBootloaderMode;
        private bool fUpdateFailed;
        private bool fUpdateFinished;

        /// <summary>
        /// The VIDs and PIDs are kept as strings exactly as passed; nothing here parses or checks
        /// them.
        /// </summary>
        public UpdateInfo(string vid, string pid, string blVid, string blPid, string firmwareFile,
            string deviceName, float firmwareVersion, ushort dataPacketSize, ushort pageSize,
            bool manualBL, bool noVerify)
        {
            strVID = vid;
            strPID = pid;
            strBLVID = blVid;
            strBLPID = blPid;
            strFirmwareFile = firmwareFile;
            strDeviceName = deviceName;
            fFirmwareVersion = firmwareVersion;
            uDataPacketSize = dataPacketSize;
            uPageSize = pageSize;
            fManualBL = manualBL;
            fNoVerify = noVerify;
        }

        public string GetVID() { return strVID; }
        public string GetPID() { return strPID; }
        public string GetBLVID() { return strBLVID; }
        public string GetBLPID() { return strBLPID; }
        public string GetProductName() { return strDeviceName; }
        /// <summary>
        /// GetProductName and GetDeviceName both return the device name given to the constructor.
        /// </summary>
        public string GetDeviceName() { return strDeviceName; }

        public float GetFirmwareVersion() { return fFirmwareVersion; }
        public void SetUpdateFirmwareVersion(float version) { fFirmwareVersion = version; }
        public float GetOldFirmwareVersion() { return fOldFirmwareVersion; }
        public void SetOldFirmwareVersion(float version) { fOldFirmwareVersion = version; }
        public float GetDeviceFirmwareVersion() { return fDeviceFirmwareVersion; }
        public void SetDeviceFirmwareVersion(float version) { fDeviceFirmwareVersion = version; }
        public void SetBootloaderVersion(float version) { fBootloaderVersion = version; }

        public bool IsSameVersion() { return fSameVersion; }
        public void SetSameVersion(bool same) { fSameVersion = same; }
        public bool IsManualBL() { return fManualBL; }
        public bool IsNoVerify() { return fNoVerify; }
        public ushort GetPageSize() { return uPageSize; }
        public ushort GetDataPacketSize() { return uDataPacketSize; }

        public bool IsInBootloaderMode() { return fInBootloaderMode; }
        public void SetInBootloaderMode(bool inBootloader) { fInBootloaderMode = inBootloader; }
        public bool IsUpdateFailed() { return fUpdateFailed; }
        public void SetUpdateFailed(bool failed) { fUpdateFailed = failed; }
        public bool IsUpdateFinished() { return fUpdateFinished; }
        public void SetUpdateFinished(bool finished) { fUpdateFinished = finished; }
    }
}
