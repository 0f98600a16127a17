using System;

namespace DeviceUpdater
{
    /// <summary>
    /// Carries one state-machine event from StateHandler to its subscribers.
    /// </summary>
    class UpdaterEvent : EventArgs
    {
        private eEvent evt;

        public UpdaterEvent(eEvent evt)
        {
            this.evt = evt;
        }

        public eEvent Get()
        {
            return evt;
        }
    }

    /// <summary>
    /// Carries the progress of the running step, 0 to 1 (the checksum verify sends 5 and 10).
    /// </summary>
    class ProgressEvent : EventArgs
    {
        private float progress;

        public ProgressEvent(float progress)
        {
            this.progress = progress;
        }

        public float Get()
        {
            return progress;
        }
    }

    /// <summary>
    /// Tells that a listed VID/PID was plugged in or removed.
    /// </summary>
    class DeviceListenerEvent : EventArgs
    {
        private Common.VidPid vidPid;
        private bool fConnected;

        public DeviceListenerEvent(Common.VidPid vidPid, bool connected)
        {
            this.vidPid = vidPid;
            this.fConnected = connected;
        }

        public Common.VidPid GetVidPid()
        {
            return vidPid;
        }

        public bool IsConnected()
        {
            return fConnected;
        }
    }
}
