/*
 * Runs the whole update from step 1's Next to the end result. Each test calls Wizard.Reset,
 * describes the device with Wizard.Device, builds an application context and clicks through it
 * with Wizard.Click, which pumps messages and returns the form shown afterwards. The checks read
 * the main screen's lblUpdateStatus and btnExit, and for completed runs compare flash with the
 * firmware file through Wizard.FlashDifference. The cases cover full and shortened hex firmware,
 * S-record firmware, failures at each step, a device that is up to date or newer and answers a
 * question box, a device plugged in after start, and one that starts in bootloader mode.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceUpdater;
using DeviceUpdater.DeviceDLL;
using Xunit;

namespace DeviceUpdaterTests
{
    /// <summary>
    /// The update on the main screen, from step 1's Next to the finish screen.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Rows vary a device fault ("busy" still has to end in completion) and the number of data
        /// lines kept from the 64 in the file.
        /// </summary>
        [Theory]
        [InlineData(null, 64)]
        [InlineData("busy", 64)]
        [InlineData(null, 48)]
        public void NagaEpicIsUpdatedFromHexAndVerifiedByChecksum(string fault, int dataLines)
        {
            // 48 of the 64 data lines end the firmware in the middle of its second page.
            string[] lines = File.ReadAllLines(Wizard.Firmware("naga.hex"));
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines.Take(dataLines).Concat(lines.Skip(64)));
            Wizard.Reset();
            Wizard.Device("Naga Epic", fault: fault, firmware: file);
            var context = new appContextNagaEpic();
            bool ended = false;
            context.ThreadExit += (s, e) => ended = true;

            Form main = Wizard.Click(context, "Button1");

            Assert.IsType<frmDeviceUpdaterMain>(main);
            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
            // A difference of 0 means every flashed byte matches the firmware file.
            Assert.Equal(0, Wizard.FlashDifference(new DLL_Device()));
            // Exit on the main screen leads to the finish screen, whose Button1 ends the context;
            // ThreadExit firing proves that.
            Assert.IsType<frmDeviceUpdaterFinish>(Wizard.Click(context, "btnExit"));
            Wizard.Click(context, "Button1");
            Assert.True(ended);
            File.Delete(file);
        }

        [Fact]
        public void AnansiIsUpdatedFromSRecordAndVerifiedByReadBack()
        {
            Wizard.Reset();
            Wizard.Device("Anansi", version: "01.01.00", firmware: "anansi.s19");
            var context = new appContextAnansi();

            Form main = Wizard.Click(context, "Button1");

            // This context leaves Common.UseVerifyChecksum off, so the run verifies some other way
            // than the checksum command.
            Assert.False(Common.UseVerifyChecksum);
            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
            Assert.Equal(0, Wizard.FlashDifference(new DLL_Device()));
        }

        /// <summary>
        /// The status keeps the text of the step that failed and appends "Update Failed.". For
        /// example, the "erase" fault gives "Erasing Device Flash Memory. . .Update Failed.".
        /// </summary>
        [Theory]
        [InlineData("erase", false, "Erasing Device Flash Memory. . .Update Failed.")]
        [InlineData("write", false, "Updating Firmware. . .Update Failed.")]
        [InlineData("verify", false, "Verifying Firmware. . .Update Failed.")]
        [InlineData("verify", true, "Verifying Firmware. . .Update Failed.")]
        [InlineData("checksum", false, "Verifying Firmware. . .Update Failed.")]
        public void AFailedStepEndsInUpdateFailedWithFinish(string fault, bool readBack, string status)
        {
            Wizard.Reset();
            // Version 01.01.00 is older than the firmware, so no question box interrupts the run.
            // readBack picks both the S-record file and the matching context.
            Wizard.Device("Naga Epic", version: "01.01.00", fault: fault, firmware: readBack ? "anansi.s19" : "naga.hex");
            ApplicationContext context = readBack ? (ApplicationContext)new appContextAnansi() : new appContextNagaEpic();

            Form main = Wizard.Click(context, "Button1");

            Assert.Equal(status, Wizard.Text(main, "lblUpdateStatus"));
            Assert.Equal("Finish", Wizard.Text(main, "btnExit"));
            Assert.True(Wizard.Get<Control>(main, "btnExit").Visible);
        }

        [Fact]
        public void UpToDateDeviceAsksAndNoCancelsWithFinish()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic", version: "01.03.00");
            var context = new appContextNagaEpic();
            // Set up before the click, because the question box is modal: the timer answers it
            // from inside its own loop, which lets Click return.
            var question = Wizard.Answer(DialogResult.No);

            Form main = Wizard.Click(context, "Button1");

            // The box shows the text of the main screen's labelDeviceHasTargetFW, matched to a
            // device already at 01.03.00.
            Assert.Equal(Wizard.Text(main, "labelDeviceHasTargetFW"), question.Value);
            Assert.Equal("Update cancelled.", Wizard.Text(main, "lblUpdateStatus"));
            Assert.Equal("Finish", Wizard.Text(main, "btnExit"));
        }

        [Fact]
        public void UpToDateDeviceIsUpdatedWhenTheUserSaysYes()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic", version: "01.04.00");
            var context = new appContextNagaEpic();
            var question = Wizard.Answer(DialogResult.Yes);

            Form main = Wizard.Click(context, "Button1");

            Assert.Equal(Wizard.Text(main, "labelDeviceHasNewerVersion"), question.Value);
            // After Yes, the update continues once the modal box has closed, so the test pumps
            // messages for up to 40 seconds until the status reads completed.
            Assert.True(Wizard.WaitFor(() => Wizard.Text(main, "lblUpdateStatus") == "Update Completed.", 40));
        }

        [Fact]
        public void DeviceArrivingAfterStartIsUpdated()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic", mode: "absent");
            var context = new appContextNagaEpic();

            Form main = Wizard.Click(context, "Button1");
            // With mode "absent" no device is found, and the main screen waits.
            Assert.Equal("No Ixtelin device detected.", Wizard.Text(main, "lblUpdateStatus"));

            Wizard.Device("Naga Epic");
            // Describing the device again and sending the plug message to the main form's WndProc
            // starts the update that was waiting.
            Wizard.DeviceChange(main);

            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
        }

        [Fact]
        public void DeviceInBootloaderModeAtStartIsUpdatedAndReturnsToNormal()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic", mode: "bootloader");
            var context = new appContextNagaEpic();

            Form main = Wizard.Click(context, "Button1");

            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
            // After the update, the device reports the VERSION_AFTER value that Wizard.Device
            // sets, "01.03.00", which shows it is back in normal mode.
            Assert.Equal("01.03.00", new DLL_Device().GetExtendedVersion());
        }
    }
}
