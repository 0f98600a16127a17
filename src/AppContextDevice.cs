/*
 * Sets up a device update session as a WinForms application context. At construction it gets the
 * device interface and copies its identifiers into the shared Common.updateInfo and into the
 * native library. It then creates the bootloader and the DeviceUpdater, in that order. Derived
 * contexts replace the device and bootloader through the virtual factory methods, and they must
 * call InitializeUI themselves because the constructor here does not. InitializeUI builds a fixed
 * list of three forms, and OnFormClosed walks that list, showing each next form where the last one
 * stood until the list runs out and the message loop ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater
{
    //this is another application context, but for devices
    class appContextDevice : ApplicationContext
    {
        #region native func
        /// <summary>
        /// Hands the VIDs, PIDs and version values to the native DeviceDll library as ANSI C
        /// strings; the void return gives no sign of whether the call worked.
        /// </summary>
        [DllImport("DeviceDll.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDeviceAndFirmwareInfo(
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strVID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strPID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strBLVID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strBLPID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strVer,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strDeviceName,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strFirmwareFile,
            float fFirmwareVersion,
            float fProtocolVersion);

        [DllImport("DeviceDongleDll.dll", EntryPoint = "SetDeviceAndFirmwareInfo", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern void SetDeviceDongleAndFirmwareInfo(
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strVID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strPID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strBLVID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strBLPID,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strVer,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strDeviceName,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPStr)] string strFirmwareFile,
            float fFirmwareVersion,
            float fProtocolVersion);
        #endregion

        #region properties
        /// <summary>
        /// A derived context sets these before it calls InitializeUI, which passes them on to
        /// Common.updateInfo and to the first form.
        /// </summary>
        protected Image PRODUCT_IMAGE
        {
            get { return m_Product_Image; }
            set { m_Product_Image = value; }
        }
        protected float FIRMWARE_VERSION
        {
            get { return m_Firmware_Version; }
            set { m_Firmware_Version = value; }
        }
        protected float FIRMWARE_VERSION_OLD
        {
            get { return m_Firmware_Version_Old; }
            set { m_Firmware_Version_Old = value; }
        }
        #endregion

        #region fields
        protected DeviceDLL.DLL_Interface device;
        protected Bootloader.BL_Base bootloader;
        protected DeviceUpdater deviceUpdater;
        protected StateHandler stateHandler;
        protected DeviceListener deviceListener;
        /// <summary>
        /// Forms are shown one at a time in list order; currIdx is the index of currForm in this
        /// list, and OnFormClosed moves it forward.
        /// </summary>
        protected List<Form> deviceForms;
        protected Form currForm;
        protected int currIdx;
        private string strVID;
        private string strPID;
        private string strBLVID;
        private string strBLPID;
        private string strMI;
        private string strProduct;
        private string strDeviceName;
        private Image m_Product_Image;
        private float m_Firmware_Version;
        private float m_Firmware_Version_Old;
        #endregion

        #region constructors
        /// <summary>
        /// InitializeDevice is virtual and runs here, so any override executes before the derived
        /// constructor's body; by then only the derived class's field initializers have run.
        /// </summary>
        public appContextDevice()
            : base()
        {
            InitializeDevice();
        }
        #endregion

        #region methods

        /// <summary>
        /// Instance field initializers run before any constructor body, so these values are already
        /// set when the constructor calls InitializeDevice. The packet and page sizes go into
        /// UpdateInfo, and the protocol version goes into the native call.
        /// </summary>
        private UInt16 uDataPacketSize = 8;
        private UInt16 uPageSize = 512;
        private float fProtocolVer = 2.5f;

        public virtual void InitializeDevice()
        {
            stateHandler = new StateHandler(eState.STATE_WAITING_BOOTLOADER);
            deviceListener = new DeviceListener();

            deviceForms = new List<Form>();
            // Every identifier below is read from whatever device GetDevice returns, so overriding
            // GetDevice changes all of them.
            device = GetDevice();
            strVID = device.GetVID();
            strPID = device.GetPID();
            strBLVID = device.GetBLVID();
            strBLPID = device.GetBLPID();
            strMI = device.GetDeviceMI();
            strProduct = device.GetProductName();
            // InitializeUI later sets the update and old firmware versions on this object; here
            // they start at 0.
            Common.updateInfo = new UpdateInfo(strVID, strPID, strBLVID, strBLPID, String.Empty, strProduct, 0f, uDataPacketSize, uPageSize, false, false);
            SetDeviceAndFirmwareInfo(strVID, strPID, strBLVID, strBLPID, strMI, String.Empty, String.Empty, 0f, fProtocolVer);

            // The bootloader must exist before DeviceUpdater is built, because that field is
            // passed into its constructor.
            InitializeBootloader(ref stateHandler, ref device);
            this.deviceUpdater = new DeviceUpdater(ref stateHandler, ref device, ref bootloader);
        }

        //to allow derived classes to return different DLL_Device types
        protected virtual DLL_Interface GetDevice()
        {
            return new DLL_Device();
        }

        //to allow derived classes to return different Bootloader
        protected virtual void InitializeBootloader(ref StateHandler stateHandler, ref DLL_Interface device)
        {
            this.bootloader = new Bootloader.BL_WinUSB(ref stateHandler, ref device);
        }

        /// <summary>
        /// Loads the localization settings stored for the product and switches the thread's UI
        /// culture before any form is created, so each form's resources are applied in that
        /// culture.
        /// </summary>
        protected virtual void InitializeUI()
        {
            String productName = Common.updateInfo.GetProductName();
            CLocalization.getInstance().retrieveRegistry(productName);
            System.Threading.Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

            Common.updateInfo.SetUpdateFirmwareVersion(m_Firmware_Version);
            Common.updateInfo.SetOldFirmwareVersion(m_Firmware_Version_Old);
            // Only this base version calls KnockOutSysTray; the step-one close button calls
            // ReviveSysTray before exiting.
            Common.KnockOutSysTray();
            deviceForms.Add(new frmDeviceUpdaterStep1(productName, m_Product_Image));
            deviceForms.Add(new frmDeviceUpdaterMain(ref this.deviceUpdater, ref this.stateHandler, ref this.deviceListener, productName));
            deviceForms.Add(new frmDeviceUpdaterFinish(productName));

            // First throws on an empty list; with the three forms just added, currIdx becomes 0.
            currForm = deviceForms.First();
            currIdx = deviceForms.IndexOf(currForm);
            currForm.Closed += new EventHandler(this.OnFormClosed);
            currForm.Show();
        }

        /// <summary>
        /// With three forms, closing form 0 sets currIdx to 1 and shows form 1. Closing form 2 sets
        /// currIdx to 3, which is not below Count, so ExitThread ends the loop.
        /// </summary>
        protected void OnFormClosed(Object sender, EventArgs e)
        {
            //after each closed, show the next...
            Point p = this.currForm.Location;
            // The location was read just above because the form is disposed here; the next form
            // opens at that same point.
            currForm.Dispose();

            if ((currIdx = currIdx + 1) < deviceForms.Count)
            {
                currForm = deviceForms.ElementAt(currIdx);
                if (currForm != null)
                {
                    // When Common.IsExiting is set, the method returns without showing the next
                    // form and without calling ExitThread.
                    if (Common.IsExiting)
                        return;

                    currForm.Closed += new EventHandler(this.OnFormClosed);
                    currForm.Location = p;
                    currForm.Show();
                    return;
                }
            }

            //no more forms, exit
            this.ExitThread();
        }
        #endregion
    }
}
