/*
 * Holds process-wide settings and helpers shared by the updater's device contexts. A context sets
 * the static flags (KillSysTray, SysTrayName, SysTrayPath, updateInfo and others) before calling
 * the helpers. KnockOutSysTray and ReviveSysTray are linked by a private flag, so a tray process
 * is restarted only after this code has killed it. CheckVersion polls the device's extended
 * version and compares it with the old and new versions held in updateInfo. The progress helpers
 * clamp a fraction into a CustomProgressBar, and VidPid pairs a VID and a PID string with a
 * presence flag that its equality ignores.
 */
namespace DeviceUpdater
{
    using CustomProgressBar;
    using global::DeviceUpdater.DeviceDLL;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    public class Common
    {
        private const int WM_USER = 0x400;
        /// <summary>
        /// 0x412 is WM_USER (0x400) plus 0x12.
        /// </summary>
        private const int WM_SYSTRAY_NOTIFY = 0x412;
        public const string ERROR_TIMEOUT = "TIMEOUT";
        public const int FIRMWARE_DELAY = 0;
        /// <summary>
        /// Folder joined with SysTrayName when the tray is restarted; while it is empty, the
        /// combined path is just SysTrayName.
        /// </summary>
        public static string SysTrayPath = "";

        [DllImport("USER32.DLL")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Runs only when KillSysTray is set and no earlier call has killed the tray, so a second
        /// call before ReviveSysTray does nothing.
        /// </summary>
        public static void KnockOutSysTray()
        {
            if (KillSysTray && !WeKilledTheSysTray)
            {
                try
                {
                    Logger.getInstance().writeLog(string.Format("Current Path: {0} ", SysTrayPath), Logger.LOG_LEVEL.DEBUG);
                    // Process.GetProcessesByName wants a name without the extension, so "tray.exe"
                    // is looked up as "tray".
                    string processName = Path.GetFileNameWithoutExtension(SysTrayName);
                    Process[] procs = Process.GetProcessesByName(processName);
                    foreach (Process proc in procs)
                    {
                        // Each matching instance is killed and followed by a 2 s pause, so two
                        // matching processes cost 4 s.
                        proc.Kill();
                        Logger.getInstance().writeLog("Just killed the systray... tired, and now we're sleeping......2s", Logger.LOG_LEVEL.DEBUG);
                        Thread.Sleep(2000);
                        Logger.getInstance().writeLog("Awake!", Logger.LOG_LEVEL.DEBUG);
                        // Set only inside the loop: when no process matches, the flag stays false
                        // and ReviveSysTray will not start anything.
                        WeKilledTheSysTray = true;
                    }
                    Logger.getInstance().writeLog(string.Format("KnockOutSysTray(): KillSysTray: {0}, WeKilledIt!: {1}", KillSysTray, WeKilledTheSysTray), Logger.LOG_LEVEL.DEBUG);
                }
                catch (Exception e)
                {
                    // Any failure is logged and swallowed; the flag then reflects only the kills
                    // that finished before it.
                    Logger.getInstance().writeLog(e.Message, Logger.LOG_LEVEL.ERROR);
                }
            }
        }

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error after a
        /// failed send.
        /// </summary>
        [DllImport("USER32.DLL", SetLastError=true)]
        public static extern int SendNotifyMessage(IntPtr hWnd, int iMsg, int wParam, IntPtr lParam);
        [DllImport("PSAPI.DLL", CharSet=CharSet.Auto)]
        public static extern int GetModuleFileNameEx(IntPtr hProcess, IntPtr hModule, StringBuilder strPath, int iPathLen);
        /// <summary>
        /// CharSet.Auto resolves to the Unicode entry points on Windows.
        /// </summary>
        [DllImport("SHELL32.DLL", CharSet=CharSet.Auto)]
        public static extern IntPtr ShellExecute(IntPtr hWnd, string strOperation, string strFile, string strParams, string strDirectory, int nShowCmd);
        /// <summary>
        /// Reads the firmware version through a new DLL_Device up to three times, one second apart.
        /// It stops early once the value equals either the old or the new version in
        /// Common.updateInfo. If neither matches after three reads, it waits another two seconds
        /// and returns without reporting anything. updateInfo must be set beforehand, because the
        /// loop condition reads it outside the try block.
        /// </summary>
        public static void CheckVersion()
        {
            DLL_Interface device = new DLL_Device();
            float fCurrDevFirmwareVersion = 0f;
            int iCount = 0;
            do
            {
                // There is no wait before the first read, so a device that already matches returns
                // at once.
                if (iCount > 0)
                {
                    Thread.Sleep(1000);
                }
                try
                {
                    // Dots are trimmed from both ends and the first five characters are parsed
                    // with the invariant culture, e.g. "1.0800" becomes "1.080", then 1.08. A
                    // shorter or unparsable string throws, is logged below and leaves the previous
                    // value in place (0 on the first pass).
                    fCurrDevFirmwareVersion = Convert.ToSingle(Convert.ToDouble(device.GetExtendedVersion().Trim(new char[] { '.' }).Substring(0, 5), System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception ce)
                {
                    Logger.getInstance().writeLog(ce.Message, Logger.LOG_LEVEL.ERROR);
                }
                Logger.getInstance().writeLog(string.Format("Read version: {0}", fCurrDevFirmwareVersion), Logger.LOG_LEVEL.DEBUG);
                iCount++;
            }
            while ((fCurrDevFirmwareVersion != updateInfo.GetOldFirmwareVersion()) && ((fCurrDevFirmwareVersion != updateInfo.GetFirmwareVersion()) && (iCount < 3)));
            if ((fCurrDevFirmwareVersion != updateInfo.GetOldFirmwareVersion()) && (fCurrDevFirmwareVersion != updateInfo.GetFirmwareVersion()))
            {
                Thread.Sleep(2000);
            }
        }

        public static bool fExiting = false;
        public static UpdateInfo updateInfo = null;
        public static bool FailPopUpEnabled = true;
        public static bool LogEnabled = false;
        public static bool IsSemaphoreTimeout = false;
        public static bool UseVerifyChecksum = true;
        public static bool KillSysTray = false;
        public static string SysTrayName = string.Empty;
        private static bool WeKilledTheSysTray = false;
        public static bool IsExiting = true;
        public static bool IsBundle = false;
        public static bool IsSecondBundle = false;
        public static bool UserClickedCancel = false;
        /// <summary>
        /// Restarts the tray only if KillSysTray is set and KnockOutSysTray actually killed it. The
        /// flag is cleared first, so later calls do nothing even if this restart fails.
        /// </summary>
        public static void ReviveSysTray()
        {
            try
            {
                Logger.getInstance().writeLog(string.Format("ReviveSysTray(): KillSysTray: {0}, WeKilledIt!: {1}", KillSysTray, WeKilledTheSysTray), Logger.LOG_LEVEL.DEBUG);
                if (KillSysTray && WeKilledTheSysTray)
                {
                    WeKilledTheSysTray = false;
                    string procFilePath = Path.Combine(SysTrayPath, SysTrayName);
                    bool isSysTrayAlive = false;
                    int iCount = 0;
                    do
                    {
                        Logger.getInstance().writeLog(string.Format("Doing CPR to sysTray {0}... {1}.", iCount + 1, procFilePath), Logger.LOG_LEVEL.DEBUG);
                        // A new process is launched on every attempt, up to three, until one with
                        // the tray's name is seen running.
                        new Process { StartInfo = { FileName = procFilePath } }.Start();
                        iCount++;
                        // The check runs right after Start, so a tray that is still loading counts
                        // as absent and triggers the 500 ms wait and another launch.
                        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(SysTrayName)).Length > 0)
                        {
                            isSysTrayAlive = true;
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                    }
                    while (!isSysTrayAlive && (iCount < 3));
                    Logger.getInstance().writeLog(string.Format("It's Aliiiiveee! {0}", isSysTrayAlive), Logger.LOG_LEVEL.DEBUG);
                }
            }
            catch (Exception e)
            {
                Logger.getInstance().writeLog(e.Message, Logger.LOG_LEVEL.ERROR);
            }
        }

        /// <summary>
        /// Fixes the range at 0 to 100, so that SetProgressBar's percentage maps straight onto
        /// Value.
        /// </summary>
        public static void ResetProgressBar(ref CustomProgressBar rProgressBar)
        {
            rProgressBar.Maximum = 100;
            rProgressBar.Minimum = 0;
            rProgressBar.Value = rProgressBar.Minimum;
        }

        /// <summary>
        /// newPercent is a fraction: 0.456 becomes 45.6, truncated to 45. A value of 1.2 gives 120,
        /// clamped to Maximum, and -0.1 gives -10, clamped to Minimum.
        /// </summary>
        public static void SetProgressBar(ref CustomProgressBar rProgressBar, float newPercent)
        {
            float percent = newPercent * 100f;
            int iPercent = ((int) percent) > rProgressBar.Maximum ? rProgressBar.Maximum : (((int) percent) < rProgressBar.Minimum ? rProgressBar.Minimum : ((int) percent));
            rProgressBar.Value = iPercent;
        }

        /// <summary>
        /// Because VidPid is a struct, SetPresent changes only the copy it is called on; a value
        /// read from a collection has to be stored back to keep the change.
        /// </summary>
        public struct VidPid
        {
            private string strVID;
            private string strPID;
            private bool fPresent;
            public VidPid(string strVID, string strPID)
            {
                this.strVID = strVID;
                this.strPID = strPID;
                this.fPresent = false;
            }

            /// <summary>
            /// The presence last seen by a device listener; == and Equals ignore it.
            /// </summary>
            public bool IsPresent()
            {
                return this.fPresent;
            }

            public void SetPresent(bool fPresent)
            {
                this.fPresent = fPresent;
            }

            public string GetVID()
            {
                return this.strVID;
            }

            public string GetPID()
            {
                return this.strPID;
            }

            public static bool operator ==(Common.VidPid vidPid1, Common.VidPid vidPid2)
            {
                // Uses ordinal string comparison on both IDs, so VID and PID text that differs
                // only in letter case counts as a different device.
                return ((vidPid1.strVID == vidPid2.strVID) && (vidPid1.strPID == vidPid2.strPID));
            }

            public static bool operator !=(Common.VidPid vidPid1, Common.VidPid vidPid2)
            {
                return !(vidPid1 == vidPid2);
            }

            public override bool Equals(object obj)
            {
                // Null and boxed values of any other type compare unequal.
                return ((obj is Common.VidPid) && (this == ((Common.VidPid)obj)));
            }

            public override int GetHashCode()
            {
                // Every value hashes to 0, which stays consistent with the equality above for any
                // pair of values.
                return 0;
            }
        }
    }
}
