/*
 * Plain holders for a device profile: a Profile owns lists of LED and Button entries plus
 * fixed-size byte buffers, and each constructor sizes its arrays up front so callers can fill them
 * by index.
 */
using System.Collections.Generic;

namespace DeviceUpdater
{
    class Button
    {
        public byte buttonID;
        public byte[] buttonFunction;

        /// <summary>
        /// datalen sets the length of buttonFunction; zero gives an empty array, and a negative
        /// value throws.
        /// </summary>
        public Button(int datalen)
        {
            buttonFunction = new byte[datalen];
        }
    }

    class LED
    {
        public byte ledID;
        public byte ledState;
        public byte ledEffect;
        public byte ledBrightness;
        public byte[] blinkParam;
        public byte[] pulsateParam;
        public LED()
        {
            blinkParam = new byte[4];
            pulsateParam = new byte[20];
            ledState = 0x00;
            ledEffect = 0x00;
            ledBrightness = 0x00;
        }
    }

    class Profile
    {
        public byte profileID;
        public byte[] profileName;
        public byte[] dpiData;
        public List<LED> ledlist;
        public List<Button> buttonlist;

        public Profile()
        {
            ledlist = new List<LED>();
            buttonlist = new List<Button>();
            profileName = new byte[80];
            dpiData = new byte[38];
        }
    }
}
