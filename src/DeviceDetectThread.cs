/*
 * Polls a list of VID/PID pairs on a background thread through the native DevExist call, and
 * raises RaiseDeviceEvent when one goes from absent to present or back. AddDevice fills the list,
 * start launches the loop, and Stop ends the whole process. Each entry carries its last seen
 * presence, so the loop compares it with the current result and writes back an updated entry when
 * the two differ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Runtime.InteropServices;

namespace DeviceUpdater
{
    class DeviceDetectThread
    {
        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        List<Common.VidPid> deviceList;

        private Thread thread;

        /// <summary>
        /// Volatile so the loop on the polling thread sees a change made from another thread.
        /// </summary>
        private volatile bool fRunning = false;

        [DllImport("DeviceDLL.dll", CharSet = CharSet.Ansi)]
        internal static extern bool DevExist(String vid, String pid);

        public void DoDeviceEvent(Common.VidPid vidPid, bool fConnected)
        {
            OnRaiseDeviceEvent(new DeviceListenerEvent(vidPid, fConnected));
        }
        private void OnRaiseDeviceEvent(DeviceListenerEvent evt)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // it null; handlers run on the polling thread.
            EventHandler<DeviceListenerEvent> handler = RaiseDeviceEvent;
            if (handler != null)
                handler(this, evt);
        }

        public DeviceDetectThread()
        {
            deviceList = new List<Common.VidPid>();

            if (thread == null)
            {
                thread = new Thread(this.run);
            }
        }

        ~DeviceDetectThread()
        {
        }

        public void AddDevice(Common.VidPid vidPid)
        {
            deviceList.Add(vidPid);
        }

        public void RemoveAll()
        {
            deviceList.Clear();
        }

        public void Stop(int retcode)
        {
            fRunning = false;
            // Environment.Exit ends the process with retcode, so the loop never gets to finish on
            // its own here.
            Environment.Exit(retcode);
        }
        /// <summary>
        /// Call this once: the thread is created in the constructor, and a second Start throws
        /// ThreadStateException.
        /// </summary>
        public void start()
        {
            // Set before Start so the loop does not read false and exit at once.
            fRunning = true;
            thread.Start();
        }

        public void run()
        {
            Common.VidPid vidPid;
            Common.VidPid newvidPid;
            while (fRunning)
            {
                for (int i = 0; i < deviceList.Count; i++)
                {
                    vidPid = deviceList[i];
                    // A copy with the same VID and PID, used to put the updated presence back at
                    // index i.
                    newvidPid = new Common.VidPid(vidPid.GetVID(), vidPid.GetPID());
                    if (DevExist(vidPid.GetVID(), vidPid.GetPID()))
                    {
                        // The presence flag holds the last seen state, so an event fires
                        // only on a change from absent to present.
                        if (vidPid.IsPresent() == false)
                        {
                            deviceList.RemoveAt(i);
                            newvidPid.SetPresent(true);
                            deviceList.Insert(i, newvidPid);

                            DoDeviceEvent(newvidPid, newvidPid.IsPresent());

                            Logger.getInstance().writeLog(string.Format("DeviceListener:: VID: {0}, PID: {1}", vidPid.GetVID(), vidPid.GetPID()), Logger.LOG_LEVEL.INFO);
                        }
                    }
                    else
                    {
                        if (vidPid.IsPresent() == true)
                        {
                            deviceList.RemoveAt(i);
                            newvidPid.SetPresent(false);
                            deviceList.Insert(i, newvidPid);

                            DoDeviceEvent(newvidPid, newvidPid.IsPresent());

                            Logger.getInstance().writeLog(string.Format("DeviceListener:: VID: {0}, PID: {1}", vidPid.GetVID(), vidPid.GetPID()), Logger.LOG_LEVEL.INFO);
                        }
                    }
                }
            }

            Trace.WriteLine("Thread exit !!!!!!!!!!!!!");
        }
    }
}
