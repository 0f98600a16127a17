using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DeviceUpdater
{
    /// <summary>
    /// Watches the listed VID/PIDs from the window's messages: on WM_DEVICECHANGE it asks the
    /// device library which of them are present and raises an event for each that changed.
    /// </summary>
    class DeviceListener
    {
        private const int WM_DEVICECHANGE = 0x0219;

        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        private List<Common.VidPid> deviceList = new List<Common.VidPid>();
        private bool fStarted = false;

        public void AddDevice(Common.VidPid vidPid)
        {
            deviceList.Add(vidPid);
        }

        public void RemoveAll()
        {
            deviceList.Clear();
        }

        /// <summary>
        /// Records which listed devices are present now, so only later changes raise events.
        /// </summary>
        public void Start(IntPtr hWnd)
        {
            for (int i = 0; i < deviceList.Count; i++)
            {
                Common.VidPid vidPid = deviceList[i];
                vidPid.SetPresent(DeviceDetectThread.DevExist(vidPid.GetVID(), vidPid.GetPID()));
                deviceList[i] = vidPid;
            }
            fStarted = true;
        }

        public void Stop(IntPtr hWnd)
        {
            fStarted = false;
        }

        public void Process(ref Message m)
        {
            if (!fStarted || m.Msg != WM_DEVICECHANGE)
                return;

            // Presence is read for every device when the message comes, before any handler runs:
            // a handler may run a whole update, which changes the devices and pumps messages.
            List<DeviceListenerEvent> changes = new List<DeviceListenerEvent>();
            for (int i = 0; i < deviceList.Count; i++)
            {
                Common.VidPid vidPid = deviceList[i];
                bool fPresent = DeviceDetectThread.DevExist(vidPid.GetVID(), vidPid.GetPID());
                if (fPresent != vidPid.IsPresent())
                {
                    vidPid.SetPresent(fPresent);
                    deviceList[i] = vidPid;
                    changes.Add(new DeviceListenerEvent(vidPid, fPresent));
                }
            }

            foreach (DeviceListenerEvent change in changes)
            {
                EventHandler<DeviceListenerEvent> handler = RaiseDeviceEvent;
                if (handler != null)
                    handler(this, change);
            }
        }
    }
}
