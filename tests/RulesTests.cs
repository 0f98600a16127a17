/*
 * Checks single rules of the update one by one: the StateHandler transition table, the clamp in
 * Common.SetProgressBar, the near-white cut of BitmapToRegion.getRegionFast, a version read that
 * holds under a comma-decimal culture, and how BL_WinUSB turns a firmware record file into packet
 * text. Private methods and fields are reached by reflection, through GetMethod or Wizard.Get. The
 * version and firmware tests depend on static state in Common and on the device description that
 * Wizard.Device writes, so those tests set it up before calling the code under test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using DeviceUpdater;
using DeviceUpdater.Bootloader;
using DeviceUpdater.DeviceDLL;
using CustomShapedFormRegion;
using Xunit;

namespace DeviceUpdaterTests
{
    /// <summary>
    /// The rules the update rests on: the state table, the progress clamp, the window shape and
    /// the conversion of firmware records into packets.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Each row gives a start state, an event and the state expected after it. Rows whose state
        /// stays the same are events that the state ignores, such as a bootloader arrival while the
        /// state is STATE_WAITING_BOOTLOADER.
        /// </summary>
        [Theory]
        [InlineData(eState.STATE_WAITING_BOOTLOADER, eEvent.EVENT_VERSION_CHECK_START, eState.STATE_CHECKING_VERSION)]
        [InlineData(eState.STATE_WAITING_USER_FINISH, eEvent.EVENT_BOOTLOADER_SWITCH_START, eState.STATE_WAITING_BOOTLOADER)]
        [InlineData(eState.STATE_CHECKING_VERSION, eEvent.EVENT_BOOTLOADER_DETECT, eState.STATE_WAITING_DEVICE)]
        [InlineData(eState.STATE_WAITING_DEVICE, eEvent.EVENT_BOOTLOADER_ARRIVAL, eState.STATE_WAITING_USER_START)]
        [InlineData(eState.STATE_WAITING_BOOTLOADER, eEvent.EVENT_BOOTLOADER_ARRIVAL, eState.STATE_WAITING_BOOTLOADER)]
        [InlineData(eState.STATE_ERASING_FLASH, eEvent.EVENT_BOOTLOADER_ARRIVAL, eState.STATE_ERASING_FLASH)]
        [InlineData(eState.STATE_WAITING_BOOTLOADER, eEvent.EVENT_WRITE_FIRMWARE_START, eState.STATE_DOWNLOADING_DATA)]
        [InlineData(eState.STATE_VERIFYING_FIRMWARE, eEvent.EVENT_UPDATE_FINISH, eState.STATE_WAITING_USER_FINISH)]
        [InlineData(eState.STATE_ERASING_FLASH, eEvent.EVENT_ERASE_FLASH_FAIL, eState.STATE_FAILED)]
        [InlineData(eState.STATE_DOWNLOADING_DATA, eEvent.EVENT_DEVICE_REMOVE, eState.STATE_FAILED)]
        [InlineData(eState.STATE_WAITING_BOOTLOADER, eEvent.EVENT_DEVICE_REMOVE, eState.STATE_WAITING_BOOTLOADER)]
        [InlineData(eState.STATE_CHECKING_VERSION, eEvent.EVENT_DEVICE_REMOVE, eState.STATE_WAITING_DEVICE)]
        [InlineData(eState.STATE_WAITING_BOOTLOADER, eEvent.EVENT_UPDATE_START, eState.STATE_WAITING_BOOTLOADER)]
        public void StateHandlerMovesByItsTable(eState from, eEvent evt, eState to)
        {
            var stateHandler = new StateHandler(from);
            var raised = new List<eEvent>();
            // Collects every event the handler raises, in order, so the check can tell a move from
            // an ignored event.
            stateHandler.RaiseUpdaterEvent += (s, e) => raised.Add(e.Get());

            stateHandler.DoEvent(evt);

            Assert.Equal(to, stateHandler.GetState());
            // On a move the handler raises EVENT_STATE_CHANGE first and then the event itself. For
            // example, STATE_ERASING_FLASH with EVENT_ERASE_FLASH_FAIL raises both and ends in
            // STATE_FAILED. When the state stays, only the event is raised.
            if (from == to)
                Assert.Equal(new[] { evt }, raised.ToArray());
            else
                Assert.Equal(new[] { eEvent.EVENT_STATE_CHANGE, evt }, raised.ToArray());
        }

        /// <summary>
        /// Rows map a fraction to the bar value: 0.5 gives 50, while 1.3 and -0.2 are held at 100
        /// and 0.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 50)]
        [InlineData(1.3f, 100)]
        [InlineData(-0.2f, 0)]
        public void SetProgressBarClampsToTheBarsRange(float progress, int value)
        {
            var bar = new CustomProgressBar.CustomProgressBar();
            // Resetting first gives the bar a known range, so the value depends only on the
            // fraction.
            Common.ResetProgressBar(ref bar);

            Common.SetProgressBar(ref bar, progress);

            Assert.Equal(value, bar.Value);
        }

        [Fact]
        public void RegionLeavesOutNearWhitePixels()
        {
            // Four pixels run from white to black, to find where the cut with White and tolerance
            // 100 falls.
            var bitmap = new Bitmap(4, 1);
            bitmap.SetPixel(0, 0, Color.White);
            bitmap.SetPixel(1, 0, Color.FromArgb(240, 240, 240));
            bitmap.SetPixel(2, 0, Color.FromArgb(200, 200, 200));
            bitmap.SetPixel(3, 0, Color.Black);

            Region region = BitmapToRegion.getRegionFast(bitmap, Color.White, 100);

            // The limit lies between (240,240,240), which is cut out, and (200,200,200), which
            // stays.
            Assert.False(region.IsVisible(0, 0));
            Assert.False(region.IsVisible(1, 0));
            Assert.True(region.IsVisible(2, 0));
            Assert.True(region.IsVisible(3, 0));
        }

        [Fact]
        public void DeviceVersionIsReadWithItsDotUnderACommaCulture()
        {
            // Reset clears the static state an earlier run leaves behind. Device describes a
            // device whose version is the default "01.02.00".
            Wizard.Reset();
            Wizard.Device("Naga Epic");
            var context = new appContextNagaEpic();
            var raised = new List<eEvent>();
            Wizard.Get<StateHandler>(context, "stateHandler").RaiseUpdaterEvent += (s, e) => raised.Add(e.Get());
            // Under de-DE the decimal separator is a comma, so the expected 1.02f from "01.02.00"
            // shows that the version is parsed without the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                typeof(global::DeviceUpdater.DeviceUpdater).GetMethod("CheckVersion", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Wizard.Get<object>(context, "deviceUpdater"), null);
            }
            finally
            {
                // Runs even if CheckVersion throws, so later tests do not inherit the comma
                // culture.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            }

            Assert.Equal(1.02f, Common.updateInfo.GetDeviceFirmwareVersion());
            Assert.Contains(eEvent.EVENT_VERSION_CHECK_FINISH, raised);
        }

        /// <summary>
        /// Records are separated by '|'. The first two rows hold the same data in Intel HEX and
        /// Motorola S-record form and expect identical packet text. The third holds a line that
        /// starts with neither ':' nor 'S' and expects a refusal (null).
        /// </summary>
        [Theory]
        [InlineData(":0A0010000102030405060708090AAF|:00000001FF", "08001000170102030405060708 0200180019090A ")]
        [InlineData("S0030000FC|S10D00100102030405060708090AAB|S9030000FC", "08001000170102030405060708 0200180019090A ")]
        [InlineData(":0A0010000102030405060708090AAF|X1234", null)]
        public void FirmwareRecordsBecomePacketsAndABadLineIsRefused(string lines, string packets)
        {
            string file = Path.GetTempFileName();
            // Turns '|' into line breaks and ends the file with one, so each record is read as its
            // own line.
            File.WriteAllText(file, lines.Replace("|", "\n") + "\n");
            Wizard.Device("Naga Epic", firmware: file);
            // Data packet size 8 and page size 512 set how ProcessFirmwareData splits the data,
            // which is why the expected text holds two packets.
            Common.updateInfo = new UpdateInfo("1532", "001F", "1532", "110F", "", "Naga Epic", 1.03f, 8, 512, false, false);
            var stateHandler = new StateHandler();
            DLL_Interface device = new DLL_Device();
            var bootloader = new BL_WinUSB(ref stateHandler, ref device);

            bool result = (bool)typeof(BL_WinUSB).GetMethod("ProcessFirmwareData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(bootloader, null);

            // The method returns true exactly when a packet text is expected; only then is
            // m_strFormattedData compared.
            Assert.Equal(packets != null, result);
            if (packets != null)
                Assert.Equal(packets, Wizard.Get<string>(bootloader, "m_strFormattedData"));
            File.Delete(file);
        }
    }
}
