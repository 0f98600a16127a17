/*
 * Entry point. It allows one running copy per product, reads the product name from the device
 * library, and runs the Windows Forms application context that matches it. A named mutex taken in
 * CheckFirstInstance enforces the single instance and is released after Application.Run returns.
 * The upper-cased name is tested against fixed substrings in order, and the first match wins.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DeviceUpdater
{
    static class Startup
    {
        /// <summary>
        /// Created with initial ownership in CheckFirstInstance and released in ReleaseInstance.
        /// </summary>
        static Mutex deviceMutex;

        [STAThread]
        static void Main(string[] args)
        {
            // Returning here skips ReleaseInstance, because this process does not own the mutex
            // and so cannot release it.
            if (!CheckFirstInstance()) //Make sure only 1 exe is running
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Points at the parent of the executable's folder.
            Common.SysTrayPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"..\");
            string productName = new DeviceDLL.DLL_Device().GetProductName().ToUpper();

            // Matching uses Contains in order, so each longer name is tested before any shorter
            // name it contains.
            if(productName.Contains("ANANSI"))
            {
                Application.Run(new appContextAnansi());
            }
            else if (productName.Contains("NAGA EPIC DOCK"))
            {
                Application.Run(new appContextNagaEpicDock());
            }
            else if(productName.Contains("NAGA EPIC"))
            {
                Application.Run(new appContextNagaEpic());
            }
            else if (productName.Contains("OROCHI"))
            {
                // An OROCHI product runs the Orochi 2013 flow, and both Mamba branches below run
                // the same context.
                Application.Run(new appContextOrochi2013());
            }
            else if(productName.Contains("TRON MOUSE"))
            {
                Application.Run(new appContextTronMouse());
            }
            else if (productName.Contains("BLACKWIDOW ULTIMATE"))
            {
                Application.Run(new appContextBlackWidowUltimate());
            }
            else if (productName.Contains("BLACKWIDOW"))
            {
                Application.Run(new appContextBlackWidow());
            }
            else if (productName.Contains("NOSTROMO"))
            {
                Application.Run(new appContextNostromo());
            }
            else if (productName.Contains("MARAUDER"))
            {
                Application.Run(new appContextMarauder());
            }
            else if (productName.Contains("CYCLOSA"))
            {
                Application.Run(new appContextCyclosa());
            }
            else if (productName.Contains("MEGALODON"))
            {
                Application.Run(new appContextMegalodon());
            }
            else if (productName.Contains("ABYSSUS"))
            {
                Application.Run(new appContextAbyssus2014());
            }
            else if (productName.Contains("IMPERATOR"))
            {
                Application.Run(new appContextImperatorII());
            }
            else if (productName.Contains("MAMBA DOCK"))
            {
                Application.Run(new appContextMambaEliteBundle());
            }
            else if (productName.Contains("MAMBA"))
            {
                Application.Run(new appContextMambaEliteBundle());
            }
            else
            {
                // An unmatched name only logs an error. No window is shown, and the mutex is still
                // released below.
                Logger.getInstance().writeLog ("Failed to initialize device! Please check whether selected product name is correct.", Logger.LOG_LEVEL.ERROR);
            }

            ReleaseInstance();
        }

        /// <summary>
        /// Make sure that only 1 firmware updater can be run and show a warning
        /// msgbox if there's another instance.
        /// Mutex is used.
        /// </summary>
        /// <returns>true --> mutex success because there's no other instance
        /// false --> mutex fail as another process is grabbing it.</returns>
        private static bool CheckFirstInstance()
        {
            bool notExists;

            // The mutex name embeds the product name as reported, not upper-cased, so different
            // products can run side by side.
            string strProductName = new DeviceDLL.DLL_Device().GetProductName();
            string mutexName = string.Format("Ixtelin{0}DeviceUpdater", strProductName);
            // notExists is true only when this call created the mutex, and in that case this
            // thread owns it.
            deviceMutex = new Mutex(true, mutexName, out notExists);
            if (!notExists)
            {
                MessageBox.Show("Another instance is already running.",
                    string.Format("Ixtelin {0} Device Updater", strProductName));
            }

            return notExists;
        }

        private static void ReleaseInstance()
        {
            if (deviceMutex == null)
                return;

            try
            {
                // ReleaseMutex has to run on the acquiring thread, and Main's thread both acquires
                // and releases it here.
                deviceMutex.ReleaseMutex();
                deviceMutex.Close();
            }
            finally
            {
                // The end marker is logged even when the release throws.
                Logger.getInstance().writeLog("------------------ End ------------------", Logger.LOG_LEVEL.DEBUG);
            }
        }
    }
}
