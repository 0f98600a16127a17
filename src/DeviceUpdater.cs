/*
 * Coordinates a firmware update by reacting to two event streams. One is the state events from the
 * shared StateHandler. The other is the plug and unplug events from a DeviceListener, matched
 * against the normal-mode and bootloader VID/PID pairs taken from Common.updateInfo at
 * construction. A device arrival starts CheckVersion, which polls the device, parses its version,
 * and either reports it current or finishes the check; that leads back to OnUpdaterStarted and the
 * switch to bootloader mode. Handlers only run after SubscribeEvents, and every step advances by
 * calling stateHandler.DoEvent rather than by calling the next method directly.
 */
using System;
using System.Windows.Forms;
using DeviceUpdater.Bootloader;
using DeviceUpdater.DeviceDLL;

namespace DeviceUpdater
{
    class DeviceUpdater
    {
        /// <summary>
        /// Caps the version-read attempts in CheckVersion at 100, about 99 seconds with the 1 s
        /// waits.
        /// </summary>
        private const int MAX_TRIES = 100;
        /// <summary>
        /// The normal-mode device and the bootloader object are supplied by the caller and shared
        /// with it; this class does not create them.
        /// </summary>
        private DLL_Interface device;
        private BL_Base deviceBL;
        private StateHandler stateHandler;

        /// <summary>
        /// Both pairs are captured once in the constructor, so later changes to Common.updateInfo's
        /// IDs are not seen by the event matching.
        /// </summary>
        private Common.VidPid deviceVidPid;
        private Common.VidPid blVidPid;

        // simulated update section
        private float MAX_SIM_COUNT = 1.1f;
        public static bool IsUpdateConfirmed = false;

        /// <summary>
        /// The ref parameters are only read. The fields hold the same references, and the device is
        /// also stored in Common.updateInfo so code reading it from there reaches the same object.
        /// </summary>
        public DeviceUpdater(ref StateHandler stateHandler, ref DLL_Interface rUpdateDevice, ref BL_Base rBLDevice)
        {
            device = rUpdateDevice;
            deviceBL = rBLDevice;
            deviceVidPid = new Common.VidPid(Common.updateInfo.GetVID(), Common.updateInfo.GetPID());
            blVidPid = new Common.VidPid(Common.updateInfo.GetBLVID(), Common.updateInfo.GetBLPID());
            Common.updateInfo.device = device;
            this.stateHandler = stateHandler;
        }

        /// <summary>
        /// Attaches both handlers and lets the bootloader subscribe its own. Calling this twice
        /// without unsubscribing attaches every handler twice, so each event would be handled
        /// twice.
        /// </summary>
        public void SubscribeEvents(ref DeviceListener rDeviceListener)
        {
            stateHandler.RaiseUpdaterEvent += new EventHandler<UpdaterEvent>(HandleUpdaterEvent);
            rDeviceListener.RaiseDeviceEvent += new EventHandler<DeviceListenerEvent>(HandleDeviceListenerEvent);

            deviceBL.SubscribeEvents();
        }

        /// <summary>
        /// Removing through fresh delegate instances works because delegates with the same target
        /// and method compare equal. Pass the same listener that was subscribed.
        /// </summary>
        public void UnsubscribeEvents(ref DeviceListener rDeviceListener)
        {
            stateHandler.RaiseUpdaterEvent -= new EventHandler<UpdaterEvent>(HandleUpdaterEvent);
            rDeviceListener.RaiseDeviceEvent -= new EventHandler<DeviceListenerEvent>(HandleDeviceListenerEvent);

            deviceBL.UnsubscribeEvents();
        }

        public Common.VidPid GetDeviceVidPid()
        {
            return deviceVidPid;
        }

        public Common.VidPid GetBLVidPid()
        {
            return blVidPid;
        }

        /// <summary>
        /// EVENT_UPDATER_START and EVENT_DEVICE_VERIFY_START share one path, and events not listed
        /// here are ignored.
        /// </summary>
        private void HandleUpdaterEvent(object sender, UpdaterEvent evt)
        {
            eEvent eventType = evt.Get();
            System.Diagnostics.Trace.WriteLine("DeviceUpdater event: " + eventType.ToString() + ".");

            switch (eventType)
            {
                case eEvent.EVENT_UPDATER_START:
                case eEvent.EVENT_DEVICE_VERIFY_START:
                    OnUpdaterStarted();
                    break;
                case eEvent.EVENT_VERSION_CHECK_START:
                    CheckVersion();
                    break;
                case eEvent.EVENT_VERSION_CHECK_FINISH:
                    // CheckVersion raises this event only when the reading is below the target.
                    // Re-raising EVENT_UPDATER_START sends the flow to the event this handler
                    // routes to OnUpdaterStarted.
                    stateHandler.DoEvent(eEvent.EVENT_UPDATER_START);
                    break;
                case eEvent.EVENT_UPDATE_BUTTON_CLICK:
                    OnUpdateButton();
                    break;
                case eEvent.EVENT_BOOTLOADER_READY:
                    OnBootloaderReady();
                    break;
                default:
                    break;
            }
        }

        // handling device connect & removing events(plug anplug)
        private void HandleDeviceListenerEvent(object sender, DeviceListenerEvent e)
        {
            Common.VidPid vidPid = e.GetVidPid();

            // The bootloader pair is checked first, so it wins if both pairs were equal. Events
            // for any other VID/PID fall through both branches and are ignored.
            if (vidPid == blVidPid )
            {
                Logger.getInstance().writeLog("Device is in bootloader mode.");

                if (e.IsConnected())
                {
                    stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_ARRIVAL);
                }
                else
                {
                    stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_REMOVE);
                }
            }
            else if (vidPid == deviceVidPid )
            {
                Logger.getInstance().writeLog("Device is in normal mode.");

                if (e.IsConnected())
                {
                    // A normal-mode arrival only starts a version check while waiting for the
                    // device; in any other state the arrival is ignored.
                    if (eState.STATE_WAITING_DEVICE == stateHandler.GetState())
                    {
                        stateHandler.DoEvent(eEvent.EVENT_VERSION_CHECK_START);
                    }
                }
                else
                {
                    // if i currently am waiting for device to kick in bootloader mode, 
                    //  ignore this device removed event
                    if (eState.STATE_WAITING_BOOTLOADER != stateHandler.GetState())
                    {
                        stateHandler.DoEvent(eEvent.EVENT_DEVICE_REMOVE);
                    }
                }
            }
        }

        /// <summary>
        /// The order is: send the native switch command, then tell the state machine the switch has
        /// started, then call deviceBL.Reset().
        /// </summary>
        public void EnterBootloader()
        {
            Logger.getInstance().writeLog("DeviceUpdater:EnterBootloader started...");
            Logger.getInstance().writeLog("Entering Bootloader......");
            device.EnterBootloader();
            stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_SWITCH_START);
            deviceBL.Reset();
        }

        /// <summary>
        /// Only the normal-mode branch acts, starting the switch unless manual bootloader mode is
        /// set. Finding only the bootloader, or nothing, just logs and raises no event.
        /// </summary>
        private void OnUpdaterStarted()
        {
            if( device.GetTheDevice() )
            {
                Logger.getInstance().writeLog(Common.updateInfo.GetProductName() + " detected(OnUpdaterStarted)");

                // call update bootloader if this device isn't set to BL manually

                if (!Common.updateInfo.IsManualBL())
                {
                    EnterBootloader();
                }
            }
            else if (deviceBL.IsConnected())
            {
                Logger.getInstance().writeLog("Bootloader detected(OnUpdaterStarted)");
            }
            else
            {
                Logger.getInstance().writeLog("No Ixtelin " + Common.updateInfo.GetProductName() + " detected(OnUpdaterStarted)");
            }
        }

        private void CheckVersion()
        {
            // Start version check after the device enters in normal mode
            
            // Giving 4 seconds for the device to settle into place in windows after
            //  reboot from bootloader.
            // Also, giving 4 seconds for slow systems to complete install of drivers, or other unknown issues
            //  that might be happening.
            bool foundDevice = false;
            int devCount = 0;
            // Detection tries at devCount 0, 1, 2 and 3. That is four GetTheDevice calls with a 1
            // s sleep before each retry, so at most about 3 s of waiting before it gives up.
            do
            {
                if (devCount > 0)
                {
                    System.Threading.Thread.Sleep(1000);  // wait for device to settle into normal operation
                }
                foundDevice = device.GetTheDevice();
                Logger.getInstance().writeLog(String.Format("CheckVersion():: device found = {0}", foundDevice));
                devCount++;
            } while (!foundDevice && devCount <= 3);
            

            if (foundDevice)
            {
                float currentVersion = 0.0f;
                int checkCount = 0;

                // With the shown nonzero firmware versions, the loop repeats only while the
                // reading is still 0 and fewer than MAX_TRIES attempts have been made. Any nonzero
                // reading, even an unexpected one, ends it.
                do
                {
                    if (checkCount > 0)
                    {
                        System.Threading.Thread.Sleep(1000);  // wait for device to settle into normal operation
                    }
                    // Application.DoEvents processes pending window messages between the blocking
                    // sleeps. Common.fExiting then lets a shutdown end the polling early.
                    Application.DoEvents();
                    if (Common.fExiting) { break; }

                    Logger.getInstance().writeLog(String.Format("Version: {0}", device.GetExtendedVersion()));
                    try
                    {
                        // Example: "1.0200" keeps its form after Trim strips leading and trailing
                        // dots, Substring(0, 5) gives "1.020", and the invariant-culture parse
                        // yields 1.02. Text shorter than five characters, or text that is not
                        // numeric, throws. The catch logs it and currentVersion keeps its last
                        // value.
                        currentVersion = Convert.ToSingle(Convert.ToDouble(device.GetExtendedVersion().Trim(new char[] { '.' }).Substring(0, 5), System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        Logger.getInstance().writeLog(ex.Message, Logger.LOG_LEVEL.ERROR);
                    }
                    Logger.getInstance().writeLog(String.Format("Read version: {0}", currentVersion));
                    checkCount++;
                } while (currentVersion != Common.updateInfo.GetOldFirmwareVersion() && 
                    currentVersion != Common.updateInfo.GetFirmwareVersion() && 
                    (currentVersion == 0.0f && checkCount < MAX_TRIES));
                // This is to verify the firmware version as well as not make it fail if the version is incorrect in the beginning.
                // if the newer firmware does not have a version number , it will give the update time to properly let the device reset.

                if (0.0f == currentVersion)
                {
                    // A reading still at 0 after all attempts, or after an exit request, is
                    // reported as a removed device.
                    stateHandler.DoEvent(eEvent.EVENT_DEVICE_REMOVE);
                    return;
                }

                float thisVersion = Common.updateInfo.GetFirmwareVersion();

                // The reading is stored before the comparison, so Common.updateInfo holds it for
                // whichever path follows.
                Common.updateInfo.SetDeviceFirmwareVersion(currentVersion);

                Logger.getInstance().writeLog(String.Format("Current version: {0}, Target: {1}.", currentVersion, thisVersion));
                // With a target of 1.08, a reading of 1.08 sets SameVersion true and 1.09 sets it
                // false, and both raise EVENT_VERSION_CURRENT. A reading of 1.07 raises
                // EVENT_VERSION_CHECK_FINISH, which leads toward the update.
                if (0.0f != currentVersion && currentVersion >= thisVersion)
                {
                    Common.updateInfo.SetSameVersion(currentVersion == thisVersion);
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CURRENT);
                }
                else
                {
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CHECK_FINISH);
                }
            }
            else if (deviceBL.IsConnected())
            {
                Logger.getInstance().writeLog("Bootloader detected(OnUpdaterStarted)");
                // The normal device is absent but the bootloader is present, so this is treated as
                // a bootloader arrival.
                stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_ARRIVAL);
            }
            else if (!deviceBL.IsConnected())
            {
                Logger.getInstance().writeLog("CheckVersion():: No Bootloader detected(OnUpdaterStarted); detecting BL..");
                // Neither the device nor the bootloader is present, so a bootloader search is
                // requested.
                stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_DETECT);
            }
            else
            {
                Logger.getInstance().writeLog("No Ixtelin " + Common.updateInfo.GetProductName() + " detected(OnUpdaterStarted)");
                stateHandler.DoEvent(eEvent.EVENT_DEVICE_REMOVE);
            }            
        }

        /// <summary>
        /// Acts in the two waiting states only; in any other state a ready bootloader is ignored.
        /// </summary>
        private void OnBootloaderReady()
        {
            eState currentState = stateHandler.GetState();

            // usually, Bootloader Ready means i can do update
            if (eState.STATE_WAITING_BOOTLOADER == currentState)
            {
                Logger.getInstance().writeLog("OnBootloaderReady...about to start update...");
                stateHandler.DoEvent(eEvent.EVENT_UPDATE_START);
            }
            else if (eState.STATE_WAITING_DEVICE == currentState && !Common.IsSemaphoreTimeout)
            {
                Logger.getInstance().writeLog("OnBootloaderReady...about to start update...");
                // While waiting for the device with no semaphore timeout, the ready bootloader is
                // treated as newly arrived.
                stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_ARRIVAL);
            }
            // in the case that we still in WAITING_DEVICE state, but we got Semaphore timeout
            //  it means, bootloader is there, but no device is there, and the device didn't have a chance to disconnect 
            //  properly, but we should quit this.
            else if (eState.STATE_WAITING_DEVICE == currentState && Common.IsSemaphoreTimeout)
            {
                Logger.getInstance().writeLog("OnBootloader mode due to semaphore timeout. Returning to normal mode....");
                stateHandler.DoEvent(eEvent.EVENT_RETURN_TO_NORMAL_MODE);
            }
        }

        /// <summary>
        /// Chooses between starting the write at once, switching to bootloader mode first, or
        /// asking the user when the firmware is already current.
        /// </summary>
        private void OnUpdateButton()
        {

            Logger.getInstance().writeLog("OnBootloaderReady...about to start update...");


            if (deviceBL.IsConnected())
            {
                stateHandler.DoEvent(eEvent.EVENT_UPDATE_START);
            }
            else if (deviceVidPid.GetPID() == "000A")  // not in bootloader...chroma was problem
            {
                // This PID goes straight to bootloader mode with no version check or prompt.
                EnterBootloader();
            }
            else
            {
                // GetVersion returns a double that is cast to float here, so the comparisons
                // against the float target use single precision.
                float currentVersion = (float)device.GetVersion();
                float thisVersion = Common.updateInfo.GetFirmwareVersion();

                if (0.0f != currentVersion)
                {
                    if (currentVersion >= Common.updateInfo.GetFirmwareVersion())
                    {
                        // With a target of 1.08, a current version of 1.09 prompts about "a newer"
                        // firmware and 1.08 about "the target". Answering No raises
                        // EVENT_VERSION_CURRENT and stops.
                        DialogResult result = MessageBox.Show(Form.ActiveForm, "Your device already has "
                            + ((currentVersion > thisVersion) ? "a newer" : "the target") + " firmware. Do you wish to proceed?",
                            Common.updateInfo.GetProductName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (DialogResult.No == result)
                        {
                            stateHandler.DoEvent(eEvent.EVENT_VERSION_CURRENT);
                            return;
                        }
                    }
                    // An older firmware, or Yes to the question: the update starts in bootloader mode.
                    EnterBootloader();
                }
                else
                {
                    // Fake update-section
                    // this is begin to update firmware itself
                    stateHandler.DoEvent(eEvent.EVENT_WRITE_FIRMWARE_START);

                    // i steps by 0.01 up to MAX_SIM_COUNT (1.1), which is about 111 steps of 100
                    // ms, roughly 11 s; float rounding can shift the count by one. The loop stops
                    // early on STATE_FAILED, and EVENT_UPDATE_FINISH is raised in both cases.
                    for (float i = 0.0f; i <= MAX_SIM_COUNT; i = i + 0.01f)
                    {
                        if (stateHandler.GetState() == eState.STATE_FAILED)
                        {
                            break;
                        }
                        stateHandler.DoProgress(i);
                        System.Threading.Thread.Sleep(100);
                    }

                    stateHandler.DoEvent(eEvent.EVENT_UPDATE_FINISH);
                    /// End of fake update section
                }

            }
        }
    }
}
