/*
 * Runs a firmware update without a user interface, and declares the device-specific launch
 * contexts built on it. The base constructor of appContextDeviceNoUI calls InitializeDevice. That
 * method reads identifiers from a device DLL, picks the connected PID, fills the shared
 * Common.updateInfo, and builds the bootloader and DeviceUpdater. The NoUI subclasses then set
 * Common flags and call startUpdate, which registers devices for detection and moves the state
 * machine; from there HandleUpdaterEvent reacts to stateHandler events, two timers bound the
 * waiting time, and ExitApp reports a numeric result over a named pipe. The other classes derive
 * from appContextDevice and build forms through InitializeUI, and appContextSWTORBundle drives a
 * mouse and a dongle with separate state handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

using DeviceUpdater.DeviceDLL;
using DeviceUpdater.Bootloader;

namespace DeviceUpdater
{ 
    /// <summary>
    /// Headless update context. Construction only prepares the device and bootloader; a subclass
    /// constructor must call startUpdate afterwards to begin detection and drive the state machine.
    /// </summary>
    class appContextDeviceNoUI : ApplicationContext
    {
        /// <summary>
        /// Device DLL wrapper chosen by GetDevice; its getters supply every identifier read in
        /// InitializeDevice.
        /// </summary>
        protected DLL_Interface device;
        protected BL_Base bootloader;
        protected DeviceUpdater deviceUpdater;
        /// <summary>
        /// Shared state machine, passed by ref to the bootloader and DeviceUpdater;
        /// HandleUpdaterEvent listens to it and also feeds events back into it.
        /// </summary>
        protected StateHandler stateHandler;
        /// <summary>
        /// Watches for the device PIDs and the bootloader VID/PID registered in startUpdate, and is
        /// stopped with the result code in UnSubscribe.
        /// </summary>
        protected DeviceDetectThread devicedetect;
        /// <summary>
        /// Started on EVENT_UPDATER_START; on expiry it ends with code 5 unless the bootloader was
        /// detected.
        /// </summary>
        System.Windows.Forms.Timer bootloadertimer;
        /// <summary>
        /// Started only on the default branch of startUpdate and stopped on EVENT_UPDATER_START, so
        /// it limits the wait before the updater starts.
        /// </summary>
        System.Windows.Forms.Timer devicetimer;
        /// <summary>
        /// Comma-separated PID list from the device DLL, split once in InitializeDevice.
        /// </summary>
        string[] strdevpidarray;

        string strVID;
        string strPIDs;
        string strPID;
        string strBLVID;
        string strBLPID;
        string strDevPIDBL;
        progressdata data;
        string strProduct;
        string strProducts;
        string strUserDataBackup;
        Common.VidPid deviceVidPid;
        Common.VidPid blVidPid;
        /// <summary>
        /// Packet size, page size and protocol version are fixed here and passed to UpdateInfo and
        /// to the native SetDeviceAndFirmwareInfo.
        /// </summary>
        ushort uDataPacketSize = 8;
        ushort uPageSize = 512;
        float fProtocolVer = 2.5f;

        /// <summary>
        /// Static, so every context in the process shares one pipe client for reporting results.
        /// </summary>
        public static PipeClient pipeclient = new PipeClient();

        /// <summary>
        /// Tells the native DLL which single PID to talk to, after the full PID list has been
        /// passed to it.
        /// </summary>
        [DllImport("DeviceDLL.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDevicePID(String pid);

        /// <summary>
        /// Presence probe by VID and PID strings; the PID loops below pass uppercased PIDs.
        /// </summary>
        [DllImport("DeviceDLL.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern bool DevExist(String vid, string pid);

        [DllImport("DeviceDll.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDeviceAndFirmwareInfo(string strVID, string strPID, string strBLVID, string strBLPID, string strVer, string strDeviceName, string strFirmwareFile, float fFirmwareVersion, float fProtocolVersion);

        /// <summary>
        /// Binds the same native entry name from the dongle DLL under a different managed name, so
        /// both imports can sit in one class.
        /// </summary>
        [DllImport("DeviceDongleDll.dll", EntryPoint = "SetDeviceAndFirmwareInfo", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDeviceDongleAndFirmwareInfo(string strVID, string strPID, string strBLVID, string strBLPID, string strVer, string strDeviceName, string strFirmwareFile, float fFirmwareVersion, float fProtocolVersion);

        [DllImport("DeviceDLL.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDeviceMI(String mi);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern int GetCurrentThreadId();
         
        /// <summary>
        /// Runs InitializeDevice, and through it the virtual GetDevice and InitializeBootloader,
        /// before any derived constructor body runs.
        /// </summary>
        public appContextDeviceNoUI()
        {
            InitializeDevice();
        }

        /// <summary>
        /// Reads the device identifiers, selects the attached PID, derives the product name,
        /// publishes everything to Common.updateInfo and the native DLL, then builds the bootloader
        /// and DeviceUpdater in that order.
        /// </summary>
        public virtual void InitializeDevice()
        {

            bootloadertimer = new System.Windows.Forms.Timer();
            // 300000 ms is five minutes; 60000 ms below is one minute.
            bootloadertimer.Interval = 300000;
            bootloadertimer.Tick += new EventHandler(bootloadertimer_Tick);

            devicetimer = new System.Windows.Forms.Timer();
            devicetimer.Interval = 60000;
            devicetimer.Tick += new EventHandler(devicetimer_Tick);

            // The machine starts in STATE_WAITING_BOOTLOADER; startUpdate later branches on
            // whatever state it holds then.
            stateHandler = new StateHandler(eState.STATE_WAITING_BOOTLOADER);

            devicedetect = new DeviceDetectThread();

            // The virtual hook runs during base construction, so an override cannot rely on fields
            // that a derived constructor sets.
            device = GetDevice();

            strVID = device.GetVID();
            strPIDs = device.GetPID();
            strBLVID = device.GetBLVID();
            strBLPID= device.GetBLPID();
            strDevPIDBL = device.GetDevPIDBL();
            strProducts = device.GetProductName();
            strUserDataBackup = device.GetUserDataBackup();
            // A list without commas gives a one-element array, which turns off the probe loop
            // below.
            strdevpidarray = strPIDs.Split(',');
            strPID = "";
            int n1 = -1;
            int n2 = -1;

            // Runs only when the list holds more than one PID. Each PID is uppercased and probed
            // with DevExist under the fixed vendor string, and the first one present wins; with
            // "0016,0017" and only 0017 attached, strPID becomes "0017".
            for (int i = 0; i < strdevpidarray.Length && strdevpidarray.Length > 1; i++)
            {
                if (DevExist("1532", strdevpidarray[i].ToUpper()))
                {
                    strPID = strdevpidarray[i];
                    break;
                }
            }
            
            if (strPID == "")
            {
                // Fallback for a single PID, or when no listed PID is attached: the first four
                // characters of the list, so "0016,0017" gives "0016". A list shorter than four
                // characters makes Substring throw.
                strPID = strPIDs.Substring(0,4);
            }


            // The product-name string is searched for the chosen PID. In the multi-PID case, a
            // missing PID stops initialisation here with a message, and the process ends with
            // result 6 (the update never started).
            n1 = strProducts.IndexOf(strPID);
            if (n1 == -1 && strdevpidarray.Length > 1)
            {
                MessageBox.Show("Product Name information wrong!");
                ExitApp(6);
                return;
            }
            else if (n1 == -1 && strdevpidarray.Length == 1)
            {
                // A single PID that does not appear in the name string takes the name from the
                // start of strProducts.
                n1 = 0;
            }
            else
            {
                // Skips the four PID characters and the one character after them, leaving n1 at
                // the start of the name.
                n1 += 5;
            }

            n2 = strProducts.IndexOf(":", n1);
            if (n2 == -1)
            {
                strProduct = strProducts.Substring(n1);
            }
            else
            {
                // The length stops four characters before the next colon, which drops the
                // following PID. With "0016:Alpha0017:Beta" and PID "0016": n1 = 5, n2 = 14,
                // length 14 - 4 - 5 = 5, giving "Alpha". For "0017": n1 = 15 and no later colon,
                // giving "Beta".
                strProduct = strProducts.Substring(n1, n2 - 4 - n1);
            }

            // Built with the full PID list rather than the chosen PID; the chosen PID, the raw
            // name string and the bootloader-mode PID are attached by the setters that follow.
            Common.updateInfo = new UpdateInfo(strVID, strPIDs, strBLVID, strBLPID, "", strProduct, "0", uDataPacketSize,uPageSize, false, false);
            Common.updateInfo.SetProductNames(strProducts);
            Common.updateInfo.SetDevPIDBL(strDevPIDBL);
            Common.updateInfo.SetDevPID(strPID);
            // Exact, case-sensitive match: only the string "FALSE" turns user-data backup off, and
            // any other value, including an empty one, turns it on.
            if (strUserDataBackup == "FALSE")
            {
                Common.SetUserDataBackup(false);
            }
            else
            {
                Common.SetUserDataBackup(true);
            }
            // The native DLL first receives the whole PID list, with empty version, name and
            // firmware-file strings and a firmware version of 0, and SetDevicePID then narrows it
            // to the chosen PID.
            SetDeviceAndFirmwareInfo(strVID, strPIDs, strBLVID, strBLPID, "","", "",0,fProtocolVer);
            SetDevicePID(strPID);
            
            // Must come before DeviceUpdater is constructed, because the updater is handed the
            // bootloader field set here.
            InitializeBootloader(ref stateHandler, ref device);
            deviceUpdater = new DeviceUpdater(ref stateHandler, ref device, ref bootloader);

        }

        /// <summary>
        /// Overridable device factory; appContextMegalodonNoUI returns a different DLL wrapper.
        /// </summary>
        protected virtual DLL_Interface GetDevice()
        {
            return new DLL_Device();
        }

        /// <summary>
        /// Overridable bootloader factory. It receives the same state handler and device the
        /// updater will use.
        /// </summary>
        protected virtual void InitializeBootloader(ref StateHandler stateHandler, ref DLL_Interface device)
        {
            bootloader = new BL_WinUSB(ref stateHandler, ref device);
        }

        /// <summary>
        /// Re-probes the PIDs and registers each with the detector, refreshes the product info in
        /// Common.updateInfo, hooks HandleUpdaterEvent, starts detection, and then fires one event
        /// chosen from the current state.
        /// </summary>
        protected virtual void startUpdate()
        {

            deviceVidPid = deviceUpdater.GetDeviceVidPid();
            blVidPid = deviceUpdater.GetBLVidPid();

            // These locals shadow the fields of the same names and are read back from
            // Common.updateInfo, so a subclass that changed updateInfo after construction is
            // honoured here.
            string strproducts = Common.updateInfo.GetPIDs();
            string[] strdevpidarray = strproducts.Split(',');
            string strVID = Common.updateInfo.GetVID();
            string strBLVID = Common.updateInfo.GetBLVID();
            string strBLPID = Common.updateInfo.GetBLPID();
            string strDevPIDBL = Common.updateInfo.GetDevPIDBL();
            string strProducts = Common.updateInfo.GetProductNames();
            string strPID = "";
            string strProductName = "";
            string MI = "";

            int n1 = -1;
            int n2 = -1;

            // Unlike InitializeDevice there is no break: every PID is added to devicedetect with
            // its presence flag, and the last present PID becomes strPID.
            for (int i = 0; i < strdevpidarray.Length && strdevpidarray.Length > 1; i++)
            {
                Common.VidPid vp = new Common.VidPid(strVID, strdevpidarray[i].ToUpper());
                if (DevExist("1532", strdevpidarray[i].ToUpper()))
                {
                    
                    vp.SetPresent(true);                    
                    strPID = strdevpidarray[i];
                }
                else
                {
                    vp.SetPresent(false);
                }
                devicedetect.AddDevice(vp);
            }

            if (strPID == "")
            {
                strPID = strproducts.Substring(0, 4);
            }

            // Same name parsing as in InitializeDevice; on a missing PID in the multi-PID case,
            // ExitApp(6) runs and the return skips subscribing and starting detection.
            n1 = strProducts.IndexOf(strPID);
            if (n1 == -1 && strdevpidarray.Length > 1)
            {
                MessageBox.Show("Product Name information wrong!");
                ExitApp(6);
                return;
            }
            else if (n1 == -1 && strdevpidarray.Length == 1)
            {
                n1 = 0;
            }
            else
            {
                n1 += 5;
            }

            n2 = strProducts.IndexOf(":", n1);
            if (n2 == -1)
            {
                strProductName = strProducts.Substring(n1);
            }
            else
            {
                strProductName = strProducts.Substring(n1, n2 - 4 - n1);
            }
            Common.updateInfo.SetDevPID(strPID);
            Common.updateInfo.SetDevPIDBL(strDevPIDBL);
            Common.updateInfo.SetProductName(strProductName);
            // MI stays empty, so SetDeviceMI always receives an empty string from this path.
            SetDevicePID(strPID);
            SetDeviceMI(MI);

            // For a second bundle run, the confirmation flag on DeviceUpdater is cleared before
            // any event is fired.
            if (Common.IsSecondBundle)
            {
                DeviceUpdater.IsUpdateConfirmed = false;
            }

            // Subscribed before the DoEvent calls below so that events raised by them reach
            // HandleUpdaterEvent.
            stateHandler.RaiseUpdaterEvent += new EventHandler<UpdaterEvent>(HandleUpdaterEvent);
            // The bootloader VID/PID is probed and registered as well, so the detector can report
            // the device coming back in bootloader mode.
            blVidPid.SetPresent(DevExist(blVidPid.GetVID(), blVidPid.GetPID()));
            devicedetect.AddDevice(blVidPid);
            // The updater subscribes to detection before start, so it receives the first detection
            // results.
            deviceUpdater.SubscribeNoUIEvent(ref devicedetect);
            devicedetect.start();
            // Resumes from the state reached during construction: waiting for the user's start
            // acts as if the bootloader arrived, waiting for a driver acts as finished
            // verification, and waiting for the user's finish acts as a current version. Any other
            // state starts the one-minute device timer and a version check.
            switch (stateHandler.GetState())
            {
                case eState.STATE_WAITING_USER_START:
                    stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_ARRIVAL);
                    break;
                case eState.STATE_WAITING_DRIVER:
                    stateHandler.DoEvent(eEvent.EVENT_DEVICE_VERIFY_FINISH);
                    break;
                case eState.STATE_WAITING_USER_FINISH:
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CURRENT);
                    break;
                default:
                    devicetimer.Enabled = true;
                    devicetimer.Start();
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CHECK_START);
                    break;
            }
        }

        /// <summary>
        /// Fires once: the timer is stopped first, then the run ends with code 6 because the
        /// updater never started.
        /// </summary>
        void devicetimer_Tick(object sender, EventArgs e)
        {
            devicetimer.Stop();
            devicetimer.Enabled = false;
            ExitApp(6);
        }

        /// <summary>
        /// Stopped before the check so it fires only once; if EVENT_BOOTLOADER_DETECT has set
        /// Common.IsEnterBL, expiry does nothing.
        /// </summary>
        void bootloadertimer_Tick(object sender, EventArgs e)
        {
            bootloadertimer.Stop();
            bootloadertimer.Enabled = false;
            if (Common.IsEnterBL == false)
            {
                ExitApp(5);
            }
        }

        /// <summary>
        /// Stands in for a user: it answers state-machine events with the next event or with a
        /// timer change, and maps each terminal event to an exit code.
        /// </summary>
        protected void HandleUpdaterEvent(Object sender, UpdaterEvent e)
        {
            switch (e.Get())
            {
                // Hands over from the one-minute device timer to the five-minute bootloader timer.
                case eEvent.EVENT_UPDATER_START:
                    devicetimer.Enabled = false;
                    devicetimer.Stop();               
                    bootloadertimer.Enabled = true;
                    bootloadertimer.Start();
                    break;
                // Plays the role of the update button: it fires only when no earlier failure is
                // recorded and the machine is waiting for the user to start.
                case eEvent.EVENT_BOOTLOADER_ARRIVAL:
                    if (Common.updateInfo.IsUpdateFailed() == false)
                    {
                        if (stateHandler.GetState() == eState.STATE_WAITING_USER_START)
                        {
                            stateHandler.DoEvent(eEvent.EVENT_UPDATE_BUTTON_CLICK);
                        }
                    }
                    break;
                // Sets the flag that bootloadertimer_Tick checks, so a detected bootloader
                // prevents exit code 5.
                case eEvent.EVENT_BOOTLOADER_DETECT:
                    Common.IsEnterBL = true;
                    Common.updateInfo.SetInBootloaderMode(true);
                    break;
                // A current version still leads to EVENT_UPDATER_START, so the headless flow
                // continues into the updater.
                case eEvent.EVENT_VERSION_CURRENT:
                    stateHandler.DoEvent(eEvent.EVENT_UPDATER_START);
                    break;
#region ___TERMINATE_PROGRAM___
                // Result codes sent through ExitApp: 0 finished, 1 erase failed, 2 write failed, 3
                // verify failed, 4 bootloader download failed; the timers and the product-name
                // check add 5 and 6.
                case eEvent.EVENT_UPDATE_FINISH:    //0
                    ExitApp(0);
                    break;

                case eEvent.EVENT_ERASE_FLASH_FAIL: //1
                    ExitApp(1);
                    break;

                case eEvent.EVENT_DOWNLOAD_BOOTLOADER_FAIL: //4
                    ExitApp(4);
                    break;

                case eEvent.EVENT_VERIFY_FIRMWARE_FAIL: //3
                    ExitApp(3);
                    break;

                case eEvent.EVENT_WRITE_FIRMWARE_FAIL:  //2
                    ExitApp(2);
                    break;
#endregion
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports the result and then detaches the handler and stops detection. ExitApp itself
        /// does not close the application context.
        /// </summary>
        private void ExitApp(int retcode)
        {

            // The data field is reused on each call, so a second call overwrites the first report.
            data.revserd = 0;       //Not used
            data.result = (byte)retcode;          //current update process result, 0:success
            // Step and progress 255 go out together with the result code.
            data.step = 255;
            data.progresss = 255.0f;

            // Sends to the pipe named "FirmwareUpdater" with 1000 as the last argument, before
            // UnSubscribe runs.
            pipeclient.Send(data, "FirmwareUpdater", 1000);
            UnSubscribe(retcode);
        }


        /// <summary>
        /// Undoes startUpdate's wiring and hands the result code to the detector's Stop.
        /// </summary>
        void UnSubscribe(int retcode)
        {
            if (stateHandler != null)
            {
                // A new delegate instance removes the handler because delegates compare equal by
                // target and method. Removing a handler that was never added does nothing.
                stateHandler.RaiseUpdaterEvent -= new EventHandler<UpdaterEvent>(HandleUpdaterEvent);
            }
            if (devicedetect != null)
            {
                // Registered devices are cleared before the updater unsubscribes from the
                // detector.
                devicedetect.RemoveAll();
                deviceUpdater?.UnsubscribeEvents(ref devicedetect);
                // deviceUpdater is cleared before the detect thread stops. It is null already
                // when InitializeDevice stopped early or ExitApp runs a second time.
                deviceUpdater = null;
                devicedetect.Stop(retcode);
            }
        }
        
    }

    /// <summary>
    /// Each NoUI subclass sets Common flags in its constructor body, after InitializeDevice has
    /// already run in the base, and then calls startUpdate.
    /// </summary>
    class appContextNaga2014NoUI : appContextDeviceNoUI
    {
        public appContextNaga2014NoUI()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            // Flags must be set before startUpdate, since the first DoEvent there may already
            // begin the update.
            startUpdate();
        }
    }

    /// <summary>
    /// UI contexts set the Common flags, product image and firmware versions before InitializeUI,
    /// which builds and shows the forms.
    /// </summary>
    class appContextNagaHex : appContextDevice
    {
        public appContextNagaHex() 
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            PRODUCT_IMAGE = Properties.Resources.naga_epic;
            FIRMWARE_VERSION = "2.1.1";
            FIRMWARE_VERSION_OLD = "2.1.0";
            InitializeUI();
        }
    }


    class appContextSWTORNoUI : appContextDeviceNoUI
    {
        public appContextSWTORNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            startUpdate();
        }
    }

    class appContextMaryNoUI : appContextDeviceNoUI
    {
        public appContextMaryNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }

    class appContextDeathStalkerNoUI : appContextDeviceNoUI
    {
        public appContextDeathStalkerNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }

    class appContextOuroboros : appContextDevice
    {
        public appContextOuroboros()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            FIRMWARE_VERSION_OLD = "1.3.2";
            FIRMWARE_VERSION = "1.4.0";
            InitializeUI();
        }
    }

    /// <summary>
    /// Updates a mouse and its dongle in one UI run. Each device gets its own state handler,
    /// listener, DLL wrapper and DeviceUpdater, and all forms sit in one ordered list.
    /// </summary>
    class appContextSWTORBundle : appContextDevice
    {
        StateHandler mouseStateHandler;
        StateHandler dongleStateHandler;
        DeviceListener mouseDeviceListener;
        DeviceListener dongleDeviceListener;
        DLL_Interface mouseDevice;
        DLL_Interface dongleDevice;
        DeviceUpdater mouseUpdater;
        DeviceUpdater dongleUpdater;

        ushort uDataPacketSize = 8;
        ushort uPageSize = 512;
        float fProtocolVer = 2.5f;

        public appContextSWTORBundle()
        {
            // Common.IsBundle and the mouse and dock version pairs are set before InitializeUI,
            // which reads them.
            Common.IsBundle = true;
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = true;
            Common.SysTrayName = "";
            Common.MOUSE_FIRMWARE_NEW = "1.2.0";
            Common.MOUSE_FIRMWARE_OLD = "1.0.0";
            Common.DOCK_FIRMWARE_NEW = "1.2.0";
            Common.DOCK_FIRMWARE_OLD = "1.0.0";
            PRODUCT_IMAGE = Properties.Resources.SWTOR_Mouse;
            InitializeUI();
        }


        /// <summary>
        /// Replaces the single-device setup with two state handlers, two listeners and an empty
        /// form list; the devices themselves are created in InitializeUI.
        /// </summary>
        public override void InitializeDevice()
        {
            mouseStateHandler = new StateHandler();
            dongleStateHandler = new StateHandler();

            mouseDeviceListener = new DeviceListener();
            dongleDeviceListener = new DeviceListener();

            deviceForms = new List<Form>();
        }

        /// <summary>
        /// Configures the mouse first, then the dongle, and finally resets Common.updateInfo to the
        /// mouse identifiers with the dock versions, before showing the first form.
        /// </summary>
        protected override void InitializeUI()
        {
            FIRMWARE_VERSION = Common.MOUSE_FIRMWARE_NEW;
            FIRMWARE_VERSION_OLD = Common.MOUSE_FIRMWARE_OLD;

            mouseDevice = new DLL_Device();

            string strVID = mouseDevice.GetVID();
            string strPID = mouseDevice.GetPID();
            string strBLVID = mouseDevice.GetBLVID();
            string strBLPID = mouseDevice.GetBLPID();
            string strDeviceName = mouseDevice.GetProductName();
            // The culture is set from the mouse product name before any form is created, so every
            // form is built under that UI culture.
            CLocalization.getInstance().retrieveRegistry(strDeviceName);
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

            // Common.updateInfo is replaced three times in this method; each form and updater
            // built in between sees the instance that is current at that point.
            Common.updateInfo = null;
            Common.updateInfo = new UpdateInfo(strVID, strPID, strBLVID, strBLPID, "", strDeviceName, "0", uDataPacketSize, uPageSize, false, false);
            SetDeviceAndFirmwareInfo(strVID, strPID, strBLVID, strBLPID, "", "", "", 0,fProtocolVer);
            Common.updateInfo.SetUpdateFirmwareVersion(FIRMWARE_VERSION);
            Common.updateInfo.SetOldFirmwareVersion(FIRMWARE_VERSION_OLD);
            Common.KnockOutSysTray();
            SetTheme();

            // The single bootloader field is assigned twice, once per device, and each
            // DeviceUpdater is built immediately after its own assignment.
            bootloader = new BL_WinUSB(ref mouseStateHandler, ref mouseDevice);
            mouseUpdater = new DeviceUpdater(ref mouseStateHandler, ref mouseDevice, ref bootloader);

            // Form order sets the wizard flow: mouse intro, mouse step, mouse updater, bundle step
            // two, dongle step, dongle updater, finish.
            deviceForms.Add(new frmDeviceUpdaterStep1Bundle(strDeviceName, PRODUCT_IMAGE));
            deviceForms.Add(new frmDeviceUpdaterStep1(strDeviceName, PRODUCT_IMAGE));
            deviceForms.Add(new frmDeviceUpdaterMain(ref mouseUpdater, ref mouseStateHandler, ref mouseDeviceListener, strDeviceName));
            deviceForms.Add(new frmDeviceUpdaterStep2Bundle(strDeviceName, PRODUCT_IMAGE));

            dongleDevice = new DLL_DeviceDongle();

            string strDongleVID = dongleDevice.GetVID();
            string strDonglePID = dongleDevice.GetPID();
            string strDongleBLVID = dongleDevice.GetBLVID();
            string strDongleBLPID = dongleDevice.GetBLPID();
            string strDongleProductName = dongleDevice.GetProductName();

            Common.updateInfo = null;
            Common.updateInfo = new UpdateInfo(strDongleVID, strDonglePID, strDongleBLVID, strDongleBLPID, "", strDeviceName, "0", uDataPacketSize, uPageSize, false, false);
            // Goes to the dongle DLL through the renamed import, so the mouse DLL keeps the
            // identifiers set above.
            SetDeviceDongleAndFirmwareInfo(strDongleVID, strDonglePID, strDongleBLVID, strDongleBLPID, "", "", "", 0, fProtocolVer);

            bootloader = new BL_WinUSB(ref dongleStateHandler, ref dongleDevice);
            dongleUpdater = new DeviceUpdater(ref dongleStateHandler, ref dongleDevice, ref bootloader);

            deviceForms.Add(new frmDeviceUpdaterStep1(strDongleProductName, Properties.Resources.SWTOR_Dock));
            deviceForms.Add(new frmDeviceUpdaterMain(ref dongleUpdater, ref dongleStateHandler, ref dongleDeviceListener, strDongleProductName));
            deviceForms.Add(new frmDeviceUpdaterFinish(strDeviceName));


            // Leaves the mouse identifiers paired with the dock version strings in
            // Common.updateInfo.
            Common.updateInfo = null;
            Common.updateInfo = new UpdateInfo(strVID, strPID, strBLVID, strBLPID, "", strDeviceName, "0", uDataPacketSize, uPageSize, false, false);
            Common.updateInfo.SetUpdateFirmwareVersion(Common.DOCK_FIRMWARE_NEW);
            Common.updateInfo.SetOldFirmwareVersion(Common.DOCK_FIRMWARE_OLD);

            // Starts at index 0; OnFormClosed is attached to this first form before it is shown.
            currForm = deviceForms.First();
            currIdx = deviceForms.IndexOf(currForm);
            currForm.Closed += OnFormClosed;
            currForm.Show();
        }


        

        /// <summary>
        /// Holds the bundle's visual settings: background, fonts, images, header and progress
        /// colours, and the button and header positions.
        /// </summary>
        Theme SetTheme()
        {
            return new Theme
            {
                Background = Properties.Resources.swtor_background,
                DefaultFont = new System.Drawing.Font("Arial", 9),
                CustomFont = new System.Drawing.Font("Terminator Two", 10),
                ProductImage = Properties.Resources.SWTOR_Mouse,
                UsbImage = Properties.Resources.SWTOR_Usb,
                ButtonImage = Properties.Resources.SWTOR_next_button,
                HeaderForeColor = System.Drawing.Color.FromArgb(14, 216, 255),
                ButtonForeColor = System.Drawing.Color.FromArgb(14, 216, 255),
                ProgressBarColor = Color.FromArgb(1, 154, 229),
                ProgressBackColor = Color.FromArgb(5, 37, 43),
                ProgressBorderColor = Color.FromArgb(5, 52, 61),
                TrimBorders = true,
                ButtonLocationX = 200,
                ButtonLocationY = 35,
                UseCustomFontAlways = false,
                HeaderX = 30,
                HeaderY = 95,
            };
        }
    }

    class appContextKrait2013 : appContextDevice
    {
        public appContextKrait2013()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            FIRMWARE_VERSION_OLD = "1.2.0";
            FIRMWARE_VERSION = "1.3.0";
            InitializeUI();
        }
    }

    /// <summary>
    /// Same headless flow as the other NoUI contexts, with checksum verification off.
    /// </summary>
    class appContextDeathAdderChromaNoUI : appContextDeviceNoUI
    {
        public appContextDeathAdderChromaNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }

    class appContextOrochi2013NoUI : appContextDeviceNoUI
    {
        public appContextOrochi2013NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }

    class appContextCyclosaNoUI : appContextDeviceNoUI
    {
        public appContextCyclosaNoUI()
        {
            startUpdate();
        }
    }

    class appContextBlackWidowRefreshT1NoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowRefreshT1NoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }        
    }

    class appContextTronMouseNoUI : appContextDeviceNoUI
    {
        public appContextTronMouseNoUI()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }

    /// <summary>
    /// Swaps both factory hooks. They run during the base constructor, before startUpdate is called
    /// here.
    /// </summary>
    class appContextMegalodonNoUI : appContextDeviceNoUI
    {
        public appContextMegalodonNoUI() : base()
        {
            startUpdate();
        }
        /// <summary>
        /// Supplies its own DLL wrapper, whose getters feed the identifier parsing in
        /// InitializeDevice.
        /// </summary>
        protected override DLL_Interface GetDevice()
        {
            return new DeviceDLL_Ena();
        }
        /// <summary>
        /// Replaces the bootloader built in the base with a different type that shares the same
        /// state handler and device.
        /// </summary>
        protected override void InitializeBootloader(ref StateHandler stateHandler, ref DLL_Interface device)
        {
            bootloader = new BL_Ena(ref stateHandler, ref device);
        }
    }

    class appContextDeathAdder2013NoUI : appContextDeviceNoUI
    {
        public appContextDeathAdder2013NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            startUpdate();
        }
    }

    class appContextBlackWidowNoUI : appContextDeviceNoUI
    {
        public appContextBlackWidowNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            startUpdate();
        }
    }


    /// <summary>
    /// Sets its flags and versions after the explicit base() call, so they are in place before
    /// InitializeUI runs.
    /// </summary>
    class appContextBlackWidowRefreshT3 : appContextDevice
    {
        public appContextBlackWidowRefreshT3() : base()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            PRODUCT_IMAGE = Properties.Resources.blackwidow;
            FIRMWARE_VERSION = "2.6.5";
            FIRMWARE_VERSION_OLD = "2.5.3";
            InitializeUI();
        }
    }

    class appContextMarauderNoUI : appContextDeviceNoUI
    {
        public appContextMarauderNoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = true;
            startUpdate();
        }
    }

    class appContextKatrina : appContextDevice
    {
        public appContextKatrina()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            FIRMWARE_VERSION_OLD = "1.0.0";
            FIRMWARE_VERSION = "1.0.12";
            InitializeUI();
        }
    }

    class appContextBlackWidowRefreshT2 : appContextDevice
    {
        public appContextBlackWidowRefreshT2()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            PRODUCT_IMAGE = Properties.Resources.blackwidow;
            FIRMWARE_VERSION = "2.6.5";
            FIRMWARE_VERSION_OLD = "2.5.3";
            InitializeUI();
        }
    }

    class appContextNagaHexNoUI : appContextDeviceNoUI
    {
        public appContextNagaHexNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            startUpdate();
        }
    }
    class appContextBlackWidowChroma : appContextDevice
    {
        public appContextBlackWidowChroma()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            PRODUCT_IMAGE = Properties.Resources.blackwidow;
            FIRMWARE_VERSION = "1.1.0";
            FIRMWARE_VERSION_OLD = "1.0.0";
            InitializeUI();
        }
    }
    class appContextNaga2014 : appContextDevice
    {
        public appContextNaga2014()
        {
            Common.UseVerifyChecksum = false;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            PRODUCT_IMAGE = Properties.Resources.naga_epic;
            FIRMWARE_VERSION = "1.1.2";
            FIRMWARE_VERSION_OLD = "1.1.1";
            InitializeUI();
        }
    }
    class appContextBlackWidowRefreshT1 : appContextDevice
    {
        public appContextBlackWidowRefreshT1()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            PRODUCT_IMAGE = Properties.Resources.blackwidow;
            FIRMWARE_VERSION = "2.6.5";
            FIRMWARE_VERSION_OLD = "2.5.3";
            InitializeUI();
        }
    }

    /// <summary>
    /// Single-device UI context that builds its forms from one shared Theme instead of the product
    /// image.
    /// </summary>
    class appContextSWTORDock : appContextDevice
    {
        public appContextSWTORDock()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = false;
            Common.SysTrayName = "";
            PRODUCT_IMAGE = Properties.Resources.SWTOR_Dock;
            FIRMWARE_VERSION = "1.2.3";
            FIRMWARE_VERSION_OLD = "1.2.2";
            InitializeUI();
        }

        /// <summary>
        /// Requires Common.updateInfo to be filled already, since the product name is read from it.
        /// Only the new firmware version is set here, and all three forms receive the same Theme
        /// instance.
        /// </summary>
        protected override void InitializeUI()
        {
            string strDeviceName = Common.updateInfo.GetProductName();
            CLocalization.getInstance().retrieveRegistry(strDeviceName);
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            Common.updateInfo.SetUpdateFirmwareVersion(FIRMWARE_VERSION);
            Theme theme = SetTheme();
            deviceForms.Add(new frmDeviceUpdaterStep1(theme));
            deviceForms.Add(new frmDeviceUpdaterMain(ref deviceUpdater, ref stateHandler, ref deviceListener, theme));
            deviceForms.Add(new frmDeviceUpdaterFinish(theme));
            currForm = deviceForms.First();
            currIdx = deviceForms.IndexOf(currForm);
            currForm.Closed += OnFormClosed;
            currForm.Show();
        }

        /// <summary>
        /// Dock theme: gold header and progress colours, dark progress background, light border,
        /// and the button placed at 110, 55.
        /// </summary>
        Theme SetTheme()
        {
            return new Theme
            {
                Background = Properties.Resources.swtor_background,
                ButtonForeColor = Color.White,
                ButtonImage = Properties.Resources.SWTOR_next_button,
                CloseButtonImage = Properties.Resources.SWTOR_exit_button,
                CustomFont = new System.Drawing.Font("Trajan Pro", 10, System.Drawing.FontStyle.Regular),
                DefaultFont = new System.Drawing.Font("DinPro-Regular", 10, System.Drawing.FontStyle.Regular),
                HeaderForeColor = Color.FromArgb(213, 159, 15),
                ProgressBarColor = Color.FromArgb(213, 159, 15),
                ProgressBackColor = Color.FromArgb(7, 1, 1),
                ProgressBorderColor = Color.FromArgb(247, 228, 126),
                TrimBorders = true,
                ButtonLocationX = 110,
                ButtonLocationY = 55,
            };
        }
    }

    /// <summary>
    /// The only context here that turns on KillSysTray with a non-empty tray program name, before
    /// startUpdate runs.
    /// </summary>
    class appContextMambaEliteDockNoUI : appContextDeviceNoUI
    {
        public appContextMambaEliteDockNoUI()
        {
            Common.UseVerifyChecksum = true;
            Common.FailPopUpEnabled = true;
            Common.KillSysTray = true;
            Common.SysTrayName = "IxtelinMambaSysTray.exe";
            startUpdate();
        }
    }

    /// <summary>
    /// Same headless flow, with checksum verification off and fail pop-ups on.
    /// </summary>
    class appContextAbysuss2014NoUI : appContextDeviceNoUI
    {
        public appContextAbysuss2014NoUI()
        {
            Common.FailPopUpEnabled = true;
            Common.UseVerifyChecksum = false;
            startUpdate();
        }
    }

}
